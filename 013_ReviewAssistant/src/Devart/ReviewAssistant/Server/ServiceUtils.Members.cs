/*
 * The ServiceUtils members the service's partial files call, written from those callers. Most are another name
 * of a member that stands in ServiceUtils.cs (or ServiceUtils.Plain.cs):
 *  - the row version of an operation (GetServerInfo): CreateImport, CreateNumericIdGenerator,
 *    CheckLoginAndGetUserProjects; stamping a row with it (ResolveAndSetRowInfo): AddToImport, UpdateRowVersion,
 *    SetRowInfoForNew, SaveEntityCommonInfo;
 *  - the next number of a review or comment (GenerateRevision): GetNextEntityNumericId, GetTemporaryNumericId,
 *    CalculateNumericId; the data version (GetLastVersion): GetDataVersion;
 *  - an error result logged (HandleError): LogError, LogAndWrapToOperationResult, ReportTransactionException,
 *    GetOperationError, GetClearErrorMessage, FillLoggedOperationResult, HandleDbQueryException, WriteErrorLog;
 *  - the role lists (GetReviewRoles, GetCommentRoles): GetRoles, CreateRolesCollection, GetCurrentRoles,
 *    CreateCommentRoles; the version filter (FilterMatches): IsReviewSuitable, IsCommentMatched;
 *  - filling a review's models (SetParticipantCollections, SetExtendedCollections): FillReviewersWatchersAssignees,
 *    FillReviewRepositories, FillReviewInfo, UpdateReviewInfo.
 * The rest have no body in either copy and are written from their callers: BuildUserLogin, GetAdminUser,
 * UpdateSynchronizationCounter and the revisions' information (GetRevisionsInfo, GetCodeBaseRevisionsInfo).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using CommentRole = Devart.ReviewAssistant.Common.CommentRole;
using ProjectUser = Devart.ReviewAssistant.Data.ProjectUser;
using Project = Devart.ReviewAssistant.Data.Project;
using ReviewInfo = Devart.ReviewAssistant.Contracts.ReviewInfo;
using ReviewRepository = Devart.ReviewAssistant.Data.ReviewRepository;
using ReviewRole = Devart.ReviewAssistant.Models.ReviewRole;
using ReviewStatus = Devart.ReviewAssistant.Common.ReviewStatus;
using RevisionInfo = Devart.ReviewAssistant.Contracts.RevisionInfo;
using RevisionStatus = Devart.ReviewAssistant.Contracts.RevisionStatus;
using User = Devart.ReviewAssistant.Data.User;

namespace Devart.ReviewAssistant.Server
{
  internal static partial class ServiceUtils
  {
    #region The operation's row version

    public static ServerInfo CreateImport(ReviewAssistantContext dataContext, DateTime startTime)
    {
      return GetServerInfo(dataContext, startTime);
    }

    public static ServerInfo CreateNumericIdGenerator(ReviewAssistantContext dataContext, DateTime startTime)
    {
      return GetServerInfo(dataContext, startTime);
    }

    public static ServerInfo CheckLoginAndGetUserProjects(ReviewAssistantContext dataContext, DateTime startTime)
    {
      return GetServerInfo(dataContext, startTime);
    }

    public static void AddToImport(ServerInfo serverInfo, IRowInfoDataModel dataObject)
    {
      ResolveAndSetRowInfo(serverInfo, dataObject);
    }

    public static void UpdateRowVersion(ServerInfo serverInfo, IRowInfoDataModel dataObject)
    {
      ResolveAndSetRowInfo(serverInfo, dataObject);
    }

    public static void SetRowInfoForNew(ServerInfo serverInfo, IRowInfoDataModel dataObject)
    {
      ResolveAndSetRowInfo(serverInfo, dataObject);
    }

    public static void SaveEntityCommonInfo(ServerInfo serverInfo, IRowInfoDataModel dataObject)
    {
      ResolveAndSetRowInfo(serverInfo, dataObject);
    }

    public static int GetNextEntityNumericId()
    {
      return GenerateRevision();
    }

    public static int GetTemporaryNumericId()
    {
      return GenerateRevision();
    }

    public static int CalculateNumericId()
    {
      return GenerateRevision();
    }

    public static int GetDataVersion(ReviewAssistantContext context)
    {
      return GetLastVersion(context);
    }

    #endregion

    #region Errors

    public static OperationResult LogError(ReviewAssistantContext context, string message, Exception exception, DateTime startTime)
    {
      return HandleError(context, message, exception, startTime);
    }

    public static OperationResult LogAndWrapToOperationResult(ReviewAssistantContext context, string message, Exception exception, DateTime startTime)
    {
      return HandleError(context, message, exception, startTime);
    }

    public static OperationResult LogAndWrapToOperationResult(ReviewAssistantContext context, string message, Exception exception, DateTime startTime, string additionalInfo)
    {
      return HandleError(context, message, exception, startTime, additionalInfo);
    }

    public static OperationResult ReportTransactionException(ReviewAssistantContext context, string message, Exception exception, DateTime startTime)
    {
      return HandleError(context, message, exception, startTime);
    }

    public static OperationResult GetOperationError(ReviewAssistantContext context, string message, Exception exception, DateTime startTime)
    {
      return HandleError(context, message, exception, startTime);
    }

    public static OperationResult GetClearErrorMessage(ReviewAssistantContext context, string message, Exception exception, DateTime startTime, string additionalInfo)
    {
      return HandleError(context, message, exception, startTime, additionalInfo);
    }

    public static OperationResult FillLoggedOperationResult(ReviewAssistantContext context, string message, Exception exception, DateTime startTime)
    {
      return HandleError(context, message, exception, startTime);
    }

    public static OperationResult HandleDbQueryException(ReviewAssistantContext context, string message, Exception exception, DateTime startTime)
    {
      return HandleError(context, message, exception, startTime);
    }

    public static OperationResult WriteErrorLog(ReviewAssistantContext context, string message, Exception exception, DateTime startTime)
    {
      return HandleError(context, message, exception, startTime);
    }

    #endregion

    #region Roles and filters

    public static List<ReviewRole> GetRoles(bool admin, bool authorProject, bool reviewer, bool author, bool repositoryMember, bool participant, bool watcher)
    {
      return GetReviewRoles(admin, authorProject, reviewer, author, repositoryMember, participant, watcher);
    }

    public static List<ReviewRole> CreateRolesCollection(bool admin, bool authorProject, bool reviewer, bool author, bool repositoryMember, bool participant, bool watcher)
    {
      return GetReviewRoles(admin, authorProject, reviewer, author, repositoryMember, participant, watcher);
    }

    public static List<CommentRole> GetCurrentRoles(bool projectMember, bool authorProject, bool author, bool any)
    {
      return GetCommentRoles(projectMember, authorProject, author, any);
    }

    public static List<CommentRole> CreateCommentRoles(bool projectMember, bool authorProject, bool author, bool any)
    {
      return GetCommentRoles(projectMember, authorProject, author, any);
    }

    public static bool IsReviewSuitable(IRowInfoDataModel model, DataFilter filter)
    {
      return FilterMatches(model, filter);
    }

    public static bool IsCommentMatched(IRowInfoDataModel model, DataFilter filter)
    {
      return FilterMatches(model, filter);
    }

    #endregion

    #region A review's models

    public static void FillReviewersWatchersAssignees(ReviewInfo reviewInfo, Data.Review review)
    {
      SetParticipantCollections(reviewInfo, review);
    }

    public static void FillReviewRepositories(ReviewInfo reviewInfo, IEnumerable<ReviewRepository> reviewRepositories)
    {
      SetExtendedCollections(reviewInfo, reviewRepositories);
    }

    public static void FillReviewInfo(ReviewInfo reviewInfo, Data.Review review)
    {
      SetExtendedCollections(reviewInfo, review);
    }

    public static void UpdateReviewInfo(ReviewInfo reviewInfo, Data.Review review)
    {
      SetExtendedCollections(reviewInfo, review);
    }

    #endregion

    #region Written from the callers

    /// <summary>
    /// The checked caller: his projects (every project for an administrator) and his role in each.
    /// </summary>
    public static UserLogin BuildUserLogin(ReviewAssistantContext context, User user)
    {
      var projectRoles = new Dictionary<Guid, ProjectRole>();
      foreach (ProjectUser member in context.ProjectUsers.Where(pu => pu.UserId == user.Id && !pu.IsDeleted && !pu.Project.IsDeleted))
        projectRoles[member.ProjectId] = member.Role;

      List<Guid> projectIds = user.IsAdmin
        ? context.Projects.Where(p => !p.IsDeleted).Select(p => p.Id).ToList()
        : projectRoles.Keys.ToList();
      return new UserLogin(user.Id, user.IsAdmin, ReadOnlyCollection.Create<Guid>(projectIds), projectRoles);
    }

    /// <summary>
    /// The default administrator.
    /// </summary>
    public static User GetAdminUser(ReviewAssistantContext context, DateTime startTime)
    {
      return context.Users.FirstOrDefault(u => u.Id == GuidHelper.FixedAdminId);
    }

    /// <summary>
    /// Checks that the project a comment or reply was saved in exists.
    /// </summary>
    public static OperationResult UpdateSynchronizationCounter(ReviewAssistantContext context, Guid projectId, DateTime startTime)
    {
      bool exists = context.Projects.Any(p => p.Id == projectId && !p.IsDeleted);
      return exists ? new OperationResult(OperationResultStatus.Ok, startTime) : new OperationResult(OperationResultStatus.DataNotFound, startTime);
    }

    public static Dictionary<string, RevisionInfo> GetCodeBaseRevisionsInfo(Guid repositoryId, string[] revisionIds, DateTime? since, ReviewAssistantContext context)
    {
      return GetRevisionsInfo(repositoryId, revisionIds, since, context);
    }

    /// <summary>
    /// For each revision of the repository: the reviews (not deleted, created since the given time) whose
    /// editions hold it, and the revision's status merged from those reviews' statuses.
    /// </summary>
    public static Dictionary<string, RevisionInfo> GetRevisionsInfo(Guid repositoryId, string[] revisionIds, DateTime? since, ReviewAssistantContext context)
    {
      var result = new Dictionary<string, RevisionInfo>();
      if (revisionIds == null)
        return result;
      foreach (string revisionId in revisionIds)
        result[revisionId] = new RevisionInfo();

      var editions = context.ReviewEditions
        .Where(e => !e.IsDeleted && e.ReviewRepository.RepositoryId == repositoryId && !e.ReviewRepository.Review.IsDeleted)
        .Select(e => new { e.RevisionsEx, e.ReviewRepository.ReviewId, e.ReviewRepository.Review.Status, Created = e.ReviewRepository.Review.RowInfo.Created });
      if (since.HasValue)
      {
        DateTime sinceTime = since.Value;
        editions = editions.Where(e => e.Created >= sinceTime);
      }

      foreach (var edition in editions.ToList())
      {
        foreach (string revisionId in new RevisionSet(edition.RevisionsEx).RevisionIds)
        {
          RevisionInfo info;
          if (!result.TryGetValue(revisionId, out info))
            continue;
          if (!info.RelatedReviews.Contains(edition.ReviewId))
            info.RelatedReviews.Add(edition.ReviewId);
          info.Status = MergeRevisionStatus(info.Status, edition.Status);
        }
      }
      return result;
    }

    #endregion
  }
}
