/*
 * The ReviewSender members its parts call and no part holds, written from those callers:
 *  - CreateReviewSenderSharedContext, GetPermissions keeping the caller's ReviewUserInfo;
 *  - Owner, the other parts' name for the service;
 *  - SendReview/ResultReview, the names the service calls Handle/GetReviewInfo by.
 * GetUserRights and the watchers' update (UpdateWatchersAndReviewersOnNewReview) have no body in either copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  internal sealed partial class ReviewAssistantService
  {
    private sealed partial class ReviewSender
    {
      private ReviewUserInfo userInfo;

      private ReviewAssistantService Owner
      {
        get { return Service; }
      }

      public OperationResult SendReview()
      {
        return Handle();
      }

      public ReviewInfo ResultReview
      {
        get { return GetReviewInfo(); }
      }

      /// <summary>
      /// The caller's role in the project of the review sent.
      /// </summary>
      private UserProjectRole GetUserRights(UserLogin user)
      {
        return new UserProjectRole(user.Id, user.GetProjectRole(reviewInfo.Review.ProjectId));
      }

      private ReviewPermissions CreateReviewSenderSharedContext(UserLogin user, ReviewInfo storedReviewInfo, UserProjectRole rights)
      {
        ReviewPermissions permissions = GetPermissions(user, storedReviewInfo, rights);
        userInfo = new ReviewUserInfo(user, permissions.IsAuthor(), permissions.IsModerator(), permissions.IsReviewer(),
          permissions.IsAssignee(), permissions.IsWatcher(), permissions.IsProjectModerator(), user.IsAdmin);
        return permissions;
      }

      /// <summary>
      /// Stores the review's watchers as sent: a moderator sets them all, any other caller only his own entry.
      /// </summary>
      private void UpdateWatchersAndReviewersOnNewReview(Review storedReview, ReviewPermissions permissions)
      {
        if (reviewInfo.Watchers == null)
          return;
        ReviewAssistantContext context = _Project.GetContext();
        Guid reviewId = reviewInfo.Review.Id;
        Dictionary<Guid, Watcher> stored = context.Set<Watcher>().Where(w => w.ReviewId == reviewId).ToDictionary(w => w.Id);
        var sentIds = new HashSet<Guid>();
        foreach (Models.Watcher watcher in reviewInfo.Watchers)
        {
          if (!permissions.IsModerator() && watcher.UserId != permissions.User.Id)
            continue;
          sentIds.Add(watcher.Id);
          Watcher storedWatcher;
          if (!stored.TryGetValue(watcher.Id, out storedWatcher))
          {
            storedWatcher = new Watcher { Id = watcher.Id, Review = storedReview };
            context.Set<Watcher>().Add(storedWatcher);
          }
          ModelMapper.FillWatcherData(storedWatcher, watcher);
        }
        foreach (Watcher storedWatcher in stored.Values)
        {
          if (!sentIds.Contains(storedWatcher.Id) && (permissions.IsModerator() || storedWatcher.UserId == permissions.User.Id))
            context.Set<Watcher>().Remove(storedWatcher);
        }
      }

      private static bool IsCheckedAssignee(ReviewAssignee assignee)
      {
        return false;
      }

      private static bool IsCheckedReviewer(Reviewer reviewer)
      {
        return false;
      }
    }
  }
}
