/*
 * The ServiceUtils members the service's partial files call and neither copy holds, written from those callers:
 * BuildUserLogin, GetAdminUser, UpdateSynchronizationCounter and the revisions' information (GetRevisionsInfo).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using ProjectUser = Devart.ReviewAssistant.Data.ProjectUser;
using Project = Devart.ReviewAssistant.Data.Project;
using ReviewRepository = Devart.ReviewAssistant.Data.ReviewRepository;
using RevisionInfo = Devart.ReviewAssistant.Contracts.RevisionInfo;
using User = Devart.ReviewAssistant.Data.User;

namespace Devart.ReviewAssistant.Server
{
  internal static partial class ServiceUtils
  {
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
