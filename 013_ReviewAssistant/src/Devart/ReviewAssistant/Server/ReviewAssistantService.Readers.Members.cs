/*
 * The members of the service's readers (GetReviews, GetReviewStatus, GetHierarchyData) that their parts call
 * under another part's names or that neither copy holds, written from the callers:
 *  - ReviewsReciever: GetReviews = SearchReviews, _data/_filter = its context and filter,
 *    GetAccessibleProjects = ReceiveProjects; GetAccessibleReviews (no body in either copy) reads the reviews of
 *    the projects through ReceiveReviewsByProjectIds, Flatten, HasRepositoryRevision, AddReviewToList,
 *    GetRepositories and SortReviews;
 *  - ReviewStatusReceiver: ReviewStatusData = Data,
 *    AssignEmptyData = SetData, GetResult = Invoke, GetData = Data;
 *  - HierarchyDataReciever.ReadData (no body in either copy).
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Project = Devart.ReviewAssistant.Data.Project;
using ProjectUser = Devart.ReviewAssistant.Data.ProjectUser;
using Repository = Devart.ReviewAssistant.Data.Repository;
using Review = Devart.ReviewAssistant.Data.Review;
using ReviewRepository = Devart.ReviewAssistant.Data.ReviewRepository;
using User = Devart.ReviewAssistant.Data.User;

namespace Devart.ReviewAssistant.Server
{
  internal sealed partial class ReviewAssistantService
  {
    private sealed partial class ReviewsReciever
    {
      private ReviewAssistantContext _data
      {
        get { return myReviewAssistantContext; }
      }

      private ReviewsFilter _filter
      {
        get { return myReviewsFilter; }
      }

      internal OperationResult GetReviews(ReviewsFilter filter, ReviewAssistantContext context, out ReviewsApiInfo reviewsApiInfo)
      {
        return SearchReviews(filter, context, out reviewsApiInfo);
      }

      private List<Models.Project> GetAccessibleProjects()
      {
        return ReceiveProjects();
      }

      /// <summary>
      /// The reviews of the projects that pass the filter: their participants, repositories and comment counts,
      /// sorted newest change first and cut to the filter's limit.
      /// </summary>
      private void GetAccessibleReviews(List<ReviewApiInfo> result, List<Models.Project> projects)
      {
        Guid[] reviewIds = ReceiveReviewsByProjectIds(projects.Select(p => p.Id).ToList()).ToArray();
        foreach (Guid[] chunk in Flatten(reviewIds))
        {
          // The participants and repositories load lazily: MySql's provider builds a UNION for many Includes
          // and mixes up its columns' types.
          List<Review> reviews = _data.Reviews.Where(r => chunk.Contains(r.Id)).ToList();
          foreach (Review review in reviews)
          {
            List<ReviewRepository> repositories = review.Repositories.Where(rr => !rr.IsDeleted).ToList();
            List<ParticipantApiInfo> participants = GetParticipants(review);
            if (myHasExtraConditions && !MatchesExtraConditions(review, repositories, participants))
              continue;

            var reviewApiInfo = new ReviewApiInfo();
            AddReviewToList(projects, review, reviewApiInfo);
            reviewApiInfo.Participants = participants;
            reviewApiInfo.Repositories = GetRepositories(repositories);
            Guid reviewId = review.Id;
            var comments = _data.Comments.Where(c => c.ReviewId == reviewId && !c.IsDeleted).Select(c => new { c.Status, c.Type }).ToList();
            reviewApiInfo.CommentsTotal = comments.Count;
            reviewApiInfo.CommentsOpen = comments.Count(c => c.Status == CommentStatus.Open);
            reviewApiInfo.Defects = comments.Count(c => c.Type == CommentType.Defect);
            reviewApiInfo.DefectsOpen = comments.Count(c => c.Type == CommentType.Defect && c.Status == CommentStatus.Open);
            result.Add(reviewApiInfo);
          }
        }
        SortReviews(result);
        if (_filter.Limit.HasValue && result.Count > _filter.Limit.Value)
          result.RemoveRange(_filter.Limit.Value, result.Count - _filter.Limit.Value);
      }

      private static List<ParticipantApiInfo> GetParticipants(Review review)
      {
        var participants = new List<ParticipantApiInfo>();
        participants.Add(NewParticipant(review.Author, Models.ReviewRole.Creator, ReviewerStatus.Pending));
        if (review.Moderator != null)
          participants.Add(NewParticipant(review.Moderator, Models.ReviewRole.Moderator, ReviewerStatus.Pending));
        foreach (ReviewAssignee assignee in review.Assignees)
          participants.Add(NewParticipant(assignee.User, Models.ReviewRole.Assignee, ReviewerStatus.Pending));
        foreach (Reviewer reviewer in review.Reviewers)
          participants.Add(NewParticipant(reviewer.User, Models.ReviewRole.Reviewer, reviewer.Status));
        foreach (Watcher watcher in review.Watchers)
          participants.Add(NewParticipant(watcher.User, Models.ReviewRole.Watcher, ReviewerStatus.Pending));
        return participants;
      }

      private static ParticipantApiInfo NewParticipant(User user, Models.ReviewRole role, ReviewerStatus state)
      {
        return new ParticipantApiInfo { Id = user.Id, Name = user.FullName, Role = role, State = state };
      }

      /// <summary>
      /// Every condition the filter gives must hold: a participant (in one of the roles, if given), a title part,
      /// a comment's text part, a revision.
      /// </summary>
      private bool MatchesExtraConditions(Review review, List<ReviewRepository> repositories, List<ParticipantApiInfo> participants)
      {
        if (_filter.Users.Count > 0)
        {
          bool anyRole = _filter.Roles == null || _filter.Roles.Count == 0;
          bool found = participants.Any(p => (anyRole || _filter.Roles.Contains(p.Role))
            && _filter.Users.Any(u => string.Equals(u, p.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(u, GetUserName(review, p.Id), StringComparison.OrdinalIgnoreCase)));
          if (!found)
            return false;
        }
        if (_filter.Titles.Count > 0
          && !_filter.Titles.Any(t => review.Title != null && review.Title.IndexOf(t, StringComparison.OrdinalIgnoreCase) >= 0))
          return false;
        if (_filter.Comments.Count > 0)
        {
          Guid reviewId = review.Id;
          List<string> texts = _data.Comments.Where(c => c.ReviewId == reviewId && !c.IsDeleted).Select(c => c.Text).ToList();
          if (!texts.Any(text => text != null && _filter.Comments.Any(c => text.IndexOf(c, StringComparison.OrdinalIgnoreCase) >= 0)))
            return false;
        }
        if (_filter.Revisions.Count > 0 && !HasRepositoryRevision(repositories))
          return false;
        return true;
      }

      private static string GetUserName(Review review, Guid userId)
      {
        if (review.Author != null && review.Author.Id == userId)
          return review.Author.Name;
        if (review.Moderator != null && review.Moderator.Id == userId)
          return review.Moderator.Name;
        User user = review.Reviewers.Select(r => r.User).Concat(review.Assignees.Select(a => a.User)).Concat(review.Watchers.Select(w => w.User))
          .FirstOrDefault(u => u.Id == userId);
        return user != null ? user.Name : null;
      }
    }

    private sealed partial class ReviewStatusReceiver
    {
      private ReviewStatusData ReviewStatusData
      {
        get { return Data; }
      }

      private void AssignEmptyData(ReviewStatusData data)
      {
        SetData(data);
      }

      public OperationResult GetResult()
      {
        return Invoke();
      }

      public ReviewStatusData GetData()
      {
        return Data;
      }
    }

    sealed partial class HierarchyDataReciever
    {
      /// <summary>
      /// The users and projects the caller sees, changed since the filter's version (all, for version -1):
      /// the projects with their members and repositories, the projects he no longer sees, and the caller.
      /// A caller with all users gets every user; otherwise himself and the members of his projects.
      /// </summary>
      public static OperationResult ReadData(ReviewAssistantContext context, UserLogin login, DataFilter filter, bool allUsers, out HierarchyData data)
      {
        int version = filter != null ? filter.Version : -1;
        DateTime now = DateTimeHelper.Now;
        var visibleProjectIds = new HashSet<Guid>(login.ProjectIds);

        List<User> users;
        if (allUsers)
        {
          users = context.Users.Where(u => u.RowInfo.Version > version).ToList();
        }
        else
        {
          List<Guid> projectIds = visibleProjectIds.ToList();
          Guid userId = login.UserId;
          users = context.Users.Where(u => u.RowInfo.Version > version && (u.Id == userId
            || context.ProjectUsers.Any(pu => pu.UserId == u.Id && !pu.IsDeleted && projectIds.Contains(pu.ProjectId)))).ToList();
        }

        var projects = new List<ProjectInfo>();
        var removedProjects = new List<Guid>();
        List<Project> changedProjects = context.Projects
          .Include(p => p.ProjectMembers).Include(p => p.Repositories)
          .Where(p => p.RowInfo.Version > version
            || p.ProjectMembers.Any(pu => pu.RowInfo.Version > version)
            || p.Repositories.Any(r => r.RowInfo.Version > version)).ToList();
        foreach (Project project in changedProjects)
        {
          if (!visibleProjectIds.Contains(project.Id))
          {
            if (version >= 0)
              removedProjects.Add(project.Id);
            continue;
          }
          projects.Add(new ProjectInfo
          {
            Project = ModelMapper.ToProjectModel(project),
            Users = project.ProjectMembers.Select(ModelMapper.ToProjectUserModel).ToArray(),
            Repositories = project.Repositories.Select(ModelMapper.ToRepositoryModel).ToArray()
          });
        }

        data = new HierarchyData
        {
          Users = users.Select(ModelMapper.ToUserModel).ToArray(),
          Projects = projects.ToArray(),
          RemovedProjects = removedProjects.ToArray(),
          CurrentUserGuid = login.UserId
        };
        return new OperationResult(OperationResultStatus.Ok, now);
      }
    }
  }
}
