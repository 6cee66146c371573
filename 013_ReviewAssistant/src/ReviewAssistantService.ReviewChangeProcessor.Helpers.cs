/*
 * Holds two nested helpers of the review service. ReviewChangeProcessor gathers small selectors
 * and predicates over reviewers, assignees, watchers and user notification settings, plus two
 * immutable holders: CallerContext for the caller's permissions and ProjectAccess for one user's
 * standing in a project. ReviewQueryBuilder turns a ReviewsFilter into a ReviewsApiInfo.
 * BuildReviews must run first because it stores the filter and data context in fields that
 * LoadProjects and HasRevisionMatch read. It then loads the non-deleted projects that pass the
 * filter and fills the review list from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common = Devart.ReviewAssistant.Common;
using Contracts = Devart.ReviewAssistant.Contracts;
using Data = Devart.ReviewAssistant.Data;
using Models = Devart.ReviewAssistant.Models;
using Model = Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Contracts;

internal sealed partial class ReviewAssistantService
{
  private sealed partial class ReviewChangeProcessor
  {
    /// <summary>
    /// Returns the full name of the first user whose Id matches, or String.Empty when no user
    /// matches, so callers never get null for a missing user.
    /// </summary>
    private string GetUserFullName(Data.ReviewAssistantContext dataContext, Guid userId)
    {
      var users = dataContext.Users.Where(u => u.Id == userId);

      if (users.Count() > 0)
        return users.First().FullName;
      else
        return String.Empty;
    }

    private void ThrowIfResultError(Contracts.OperationResult result)
    {
      if (result.IsError)
        throw new Contracts.OperationResultException(result);
    }

    private void ThrowResultError(Contracts.OperationResultStatus status, string notification)
    {
      // The error is stamped with the context clock when a context exists, otherwise with the
      // common helper's clock.
      throw new OperationResultException(status, notification, (context != null) ? context.Now() : Common.DateTimeHelper.Now);
    }

    /// <summary>
    /// The pair (ReviewId, UserId) identifies one user's assignment on one review. KeyValuePair
    /// compares both parts by value, so two rows for the same user and review give equal keys.
    /// </summary>
    private static KeyValuePair<Guid, Guid> GetAssigneeKey(Data.ReviewAssignee a)
    {
      return new KeyValuePair<Guid, Guid>(a.ReviewId, a.UserId);
    }

    /// <summary>
    /// Always returns false as written, so no assignee is excluded by this predicate.
    /// </summary>
    private static bool IsAssigneeExcluded(Data.ReviewAssignee a)
    {
      return false;
    }

    private static KeyValuePair<Guid, Guid> GetReviewerKey(Data.Reviewer r)
    {
      return new KeyValuePair<Guid, Guid>(r.ReviewId, r.UserId);
    }

    private static bool IsReviewerExcluded(Data.Reviewer r)
    {
      return false;
    }

    private static KeyValuePair<Guid, Guid> GetWatcherKey(Data.Watcher w)
    {
      return new KeyValuePair<Guid, Guid>(w.ReviewId, w.UserId);
    }

    private static bool IsWatcherExcluded(Data.Watcher w)
    {
      return false;
    }

    /// <summary>
    /// NeedApprove means the reviewer has not yet given a verdict. NotApproved, checked below,
    /// counts as blocking.
    /// </summary>
    private static bool IsReviewerUnreviewed(Models.Reviewer r)
    {
      return r.Status == Common.ReviewerStatus.Pending;
    }

    private static bool IsReviewerBlocked(Models.Reviewer r)
    {
      return r.Status == Common.ReviewerStatus.ReworkNeeded;
    }

    private static Guid GetReviewerId(Models.Reviewer r)
    {
      return r.Id;
    }

    private static Guid GetAssigneeId(Models.ReviewAssignee a)
    {
      return a.Id;
    }

    private static bool NotifiesOnNewReviews(Data.User u)
    {
      // AllEvents in NotifyNewReviews is the only level that makes this true.
      return u.NotificationPreferences.NotifyNewReviews == Common.NotificationLevel.AllEvents;
    }

    private static bool NotifiesOnAllNewReviews(Data.User u)
    {
      // True only for the OnlyOwnElements level of NotifyNewReviews.
      return u.NotificationPreferences.NotifyNewReviews == Common.NotificationLevel.OnlyUserIsInvolved;
    }

    private static bool NotifiesOnOldReviews(Data.User u)
    {
      return u.NotificationPreferences.NotifyOldReviews == Common.NotificationLevel.AllEvents;
    }

    private static bool IsReviewerApproved(Models.Reviewer r)
    {
      return r.Status == Common.ReviewerStatus.Accepted;
    }

    private static Guid GetAssigneeUser(Models.ReviewAssignee a)
    {
      return a.UserId;
    }

    private static Guid GetAssigneeUserKey(Models.ReviewAssignee a)
    {
      return a.UserId;
    }

    private string GetAssigneeUserFullName(Models.ReviewAssignee a)
    {
      // Makes a fresh lookup on every call and returns an empty string when the user no longer
      // exists.
      return GetUserFullName(context.DataContext(), a.UserId);
    }

    /// <summary>
    /// Holds the caller's session and permission flags, all set once in the constructor. The
    /// setters are private, so the object is read-only afterwards.
    /// </summary>
    internal sealed class CallerContext
    {
      private UserSession currentUser;

      private bool canRead;
      private bool canWrite;
      private bool canManage;
      private bool canApprove;
      private bool canComment;
      private bool canDelete;
      private bool canModerate;
      private IList<Models.ReviewRole> roles;

      public CallerContext(UserSession callerInfo, bool canRead,
        bool canWrite,
        bool canManage,
        bool canApprove,
        bool canComment,
        bool canDelete,
        bool canModerate)
      {
        CurrentUser = callerInfo;

        SetCanRead(canRead);
        SetCanWrite(canWrite);
        SetCanManage(canManage);
        SetCanApprove(canApprove);
        SetCanComment(canComment);
        SetCanDelete(canDelete);
        SetCanModerate(canModerate);
        // The role list is derived once from the flags passed here. The arguments go in the order
        // this call lists them, with a fixed false last, and canModerate is not among them.
        SetRoles(ReviewHelpers.BuildReviewRoles(canComment, canRead, canManage, canWrite, canApprove, canDelete, false));
      }

      public UserSession CurrentUser
      {
        get { return currentUser; }
        private set { currentUser = value; }
      }

      public bool CanRead()
      {
        return canRead;
      }

      private void SetCanRead(bool newVal)
      {
        canRead = newVal;
      }

      public bool CanWrite()
      {
        return canWrite;
      }

      private void SetCanWrite(bool newVal)
      {
        canWrite = newVal;
      }

      public bool CanManage()
      {
        return canManage;
      }

      private void SetCanManage(bool newVal)
      {
        canManage = newVal;
      }

      public bool CanApprove()
      {
        return canApprove;
      }

      private void SetCanApprove(bool newVal)
      {
        canApprove = newVal;
      }

      public bool CanComment()
      {
        return canComment;
      }

      private void SetCanComment(bool newVal)
      {
        canComment = newVal;
      }

      public bool CanDelete()
      {
        return canDelete;
      }

      private void SetCanDelete(bool newVal)
      {
        canDelete = newVal;
      }

      public bool CanModerate()
      {
        return canModerate;
      }

      private void SetCanModerate(bool newVal)
      {
        canModerate = newVal;
      }

      public IList<Models.ReviewRole> GetRoles()
      {
        return roles;
      }

      private void SetRoles(IList<Models.ReviewRole> newVal)
      {
        roles = newVal;
      }
    }

    /// <summary>
    /// Read-only record of one user's moderator flag, ownership and role in a project, set only by
    /// the constructor.
    /// </summary>
    internal sealed class ProjectAccess
    {
      private Guid userId;
      private bool isModerator;
      private Common.ProjectRole projectRole;
      private bool isOwner;

      public ProjectAccess(Guid userId, bool isModerator, bool isOwner, Common.ProjectRole projectRole)
      {
        SetUserId(userId);
        SetIsModerator(isModerator);
        SetIsOwner(isOwner);
        SetProjectRole(projectRole);
      }

      public Guid GetUserId()
      {
        return userId;
      }

      private void SetUserId(Guid newVal)
      {
        userId = newVal;
      }

      public bool IsModerator()
      {
        return isModerator;
      }

      private void SetIsModerator(bool newVal)
      {
        isModerator = newVal;
      }

      public Common.ProjectRole GetProjectRole()
      {
        return projectRole;
      }

      private void SetProjectRole(Common.ProjectRole newVal)
      {
        projectRole = newVal;
      }

      public bool IsOwner()
      {
        return isOwner;
      }

      private void SetIsOwner(bool newVal)
      {
        isOwner = newVal;
      }
    }
  }

  private sealed partial class ReviewQueryBuilder
  {
    private Data.ReviewAssistantContext context;
    private ReviewsFilter filter;
    /// <summary>
    /// True when any user, revision, comment or title filter is present. It is computed after the
    /// projects are loaded.
    /// </summary>
    private bool hasUserOrRevisionFilter;

    /// <summary>
    /// Always returns OperationResult.Ok. When no project passes the filter, reviews holds an empty
    /// list rather than null.
    /// </summary>
    internal OperationResult BuildReviews(ReviewsFilter filter, Data.ReviewAssistantContext context, out ReviewsApiInfo reviews)
    {
      this.filter = filter;
      this.context = context;

      reviews = new ReviewsApiInfo();
      reviews.Reviews = new List<ReviewApiInfo>();
      var projects = LoadProjects();
      hasUserOrRevisionFilter = filter.Users.Count > 0 || filter.Revisions.Count > 0 || filter.Comments.Count > 0 || filter.Titles.Count > 0;

      if (projects.Count() > 0)
      {
        FillReviews(reviews.Reviews, projects);
      }

      return OperationResult.Ok;
    }

    /// <summary>
    /// Turns each review repository into an API record whose Revisions string joins the revisions
    /// of its editions with ';', oldest edition first. For example, editions with "a" and then
    /// "b;c" give "a;b;c;", which Trim reduces to "a;b;c". A null input gives an empty list.
    /// </summary>
    private static List<RepositoryApiInfo> BuildRepositories(List<Data.ReviewRepository> dataRepositories)
    {
      RepositoryApiInfo reviewRepository;
      List<RepositoryApiInfo> result = new List<RepositoryApiInfo>();

      if (dataRepositories != null)
      {
        // List.Sort reorders the caller's list in place, so the caller sees the repositories
        // sorted by creation afterwards.
        dataRepositories.Sort(CompareRepositoriesByCreated);

        foreach (var repository in dataRepositories)
        {
          reviewRepository = new RepositoryApiInfo();
          reviewRepository.Id = repository.Id;
          reviewRepository.Name = repository.Repository.Description;

          reviewRepository.Revisions = String.Empty;
          foreach (var revision in repository.Editions.OrderBy(item => GetEditionCreated(item)))
          {
            reviewRepository.Revisions += revision.RevisionsEx + @";";
          }

          // Trim also removes leading separators, for example one left by an edition with empty
          // revisions.
          reviewRepository.Revisions = reviewRepository.Revisions.Trim(';');

          result.Add(reviewRepository);
        }
      }

      return result;
    }

    private static void FillReviewInfo(List<Models.Project> projects, Data.Review review, ReviewApiInfo abstractReview)
    {
      var dataReview = review;
      // Project is null when the review's project is not among the loaded projects, for example
      // when it was filtered out or deleted.
      var project = projects.FirstOrDefault(item => item.Id == dataReview.ProjectId);

      abstractReview.Review = ModelMapper.ToReviewModel(review);
      abstractReview.Project = project;
    }

    /// <summary>
    /// Returns true as soon as one revision of any edition matches a filter revision, ignoring
    /// case. For example, "ABC;def" matches a filter of "abc". Editions with null RevisionsEx are
    /// skipped, and an empty repository list returns false.
    /// </summary>
    private bool HasRevisionMatch(List<Data.ReviewRepository> repositories)
    {
      foreach (var repository in repositories)
      {
        foreach (var edition in repository.Editions)
        {
          if (edition.RevisionsEx != null)
          {
            if (edition.RevisionsEx.Split(';').Intersect(filter.Revisions, StringComparer.OrdinalIgnoreCase).Any())
            {
              return true;
            }
          }
        }
      }

      return false;
    }

    private void SortReviews(List<ReviewApiInfo> reviews)
    {
      reviews.Sort(CompareReviewApiInfos);
    }

    /// <summary>
    /// Pairs each id with its index, groups the pairs by the key part built from them, and turns
    /// each group into an array. GroupBy keeps the groups in order of their first member.
    /// </summary>
    private List<Guid[]> GroupIdsIntoBatches(Guid[] data)
    {
      var assigneeTotalBlocks = data.Select((item, index) => MakeGroupKey(item, index))
                      .GroupBy(x => GetGroupKeyPart(x))
                      .Select(p => ToGuidArray(p)).ToList();
      return assigneeTotalBlocks;
    }

    private List<Model.Project> LoadProjects()
    {
      // A project is matched by either its Id or its Name, compared upper-cased.
      var dataProjects = context.Projects.Where(item => !item.IsDeleted);
      var needAllProjects = this.filter.Projects.Count == 0;
      List<Data.Project> filteredProjects = new List<Data.Project>();
      var result = new List<Model.Project>();
      // This local set hides the filter field, so the field is reached through this.filter.
      HashSet<string> filter = new HashSet<string>();

      foreach (var item in this.filter.Projects)
      {
        filter.Add(item.ToUpperInvariant());
      }

      string projectData;
      string projectName;
      foreach (var item in dataProjects)
      {
        // Guid.ToString gives lower-case hex, so both sides are upper-cased to compare ids without
        // regard to case.
        projectData = item.Id.ToString().ToUpperInvariant();
        projectName = item.Name.ToUpperInvariant();

        // An empty project filter selects every non-deleted project.
        if (needAllProjects || filter.Contains(projectData) || filter.Contains(projectName))
        {
          filteredProjects.Add(item);
        }
      }

      foreach (var item in filteredProjects)
      {
        result.Add(ModelMapper.ToProjectModel(item));
      }

      return result;
    }
  }
}
