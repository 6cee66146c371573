/*
 * The ReviewSender members its parts call under names another part gives them, written from those callers.
 * ReviewSender.Execute runs the steps of a review save; the Permissions, Helpers and ReviewSender parts hold them
 * under other names:
 *  - FindStoredReview = LoadReview, CreateReviewSenderSharedContext = GetPermissions,
 *    CheckOrSetPermissions = ApplyStatusChange, CopyReviewListsToStoredReview = UpdateAssignees,
 *    UpdateNewIterationStatus = UpdateReviewers, UpdateStoredReviewInfo = SaveRepositories,
 *    GetUpdatedReviewStatus = SetReviewStatus, SaveFilesToStoredReview = SaveComments,
 *    SendNotifications = SendNotification, UpdateReviewRepository = AddEmptyReviewEdition,
 *    CollectNotificationArgs = GetOperationResultFromRevisions, AddNotification = FillEventMailItems,
 *    ThrowIfFailed = CheckOperationResult, ThrowFault = ThrowOperationResult,
 *    CanModifyStatus = IsModeratorOrReviewerOrAssignee, HitReviewAssistantGA = UpdateUserLastActivity;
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

      private void ThrowIfFailed(OperationResult operationResult)
      {
        CheckOperationResult(operationResult);
      }

      private void ThrowFault(OperationResultStatus status, string message)
      {
        ThrowOperationResult(status, message);
      }

      /// <summary>
      /// The caller's role in the project of the review sent.
      /// </summary>
      private UserProjectRole GetUserRights(UserLogin user)
      {
        return new UserProjectRole(user.Id, user.GetProjectRole(reviewInfo.Review.ProjectId));
      }

      private ReviewInfo FindStoredReview(out Review storedReview)
      {
        return LoadReview(out storedReview);
      }

      private ReviewPermissions CreateReviewSenderSharedContext(UserLogin user, ReviewInfo storedReviewInfo, UserProjectRole rights)
      {
        ReviewPermissions permissions = GetPermissions(user, storedReviewInfo, rights);
        userInfo = new ReviewUserInfo(user, permissions.IsAuthor(), permissions.IsModerator(), permissions.IsReviewer(),
          permissions.IsAssignee(), permissions.IsWatcher(), permissions.IsProjectModerator(), user.IsAdmin);
        return permissions;
      }

      private void CheckOrSetPermissions(UserProjectRole rights, ReviewInfo storedReviewInfo, ReviewPermissions permissions,
        out ReviewerStatus? reviewerVote, out bool isRefreshIteration)
      {
        ApplyStatusChange(rights, storedReviewInfo, permissions, out reviewerVote, out isRefreshIteration);
      }

      private void CopyReviewListsToStoredReview(Review storedReview, ReviewPermissions permissions)
      {
        UpdateAssignees(storedReview, permissions);
      }

      private void UpdateNewIterationStatus(Review storedReview, ReviewPermissions permissions, ReviewerStatus? reviewerVote, bool isRefreshIteration)
      {
        UpdateReviewers(storedReview, permissions, reviewerVote, isRefreshIteration);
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

      private void UpdateStoredReviewInfo(Review storedReview)
      {
        SaveRepositories(storedReview);
      }

      private ReviewStatus GetUpdatedReviewStatus(Review storedReview)
      {
        return SetReviewStatus(storedReview);
      }

      private void SaveFilesToStoredReview(ReviewInfo storedReviewInfo, ReviewPermissions permissions)
      {
        SaveComments(storedReviewInfo, permissions);
      }

      private void HitReviewAssistantGA(ReviewAssistantContext context, Guid userId)
      {
        UpdateUserLastActivity(context, userId);
      }

      private void SendNotifications(ReviewInfo storedReviewInfo, Guid userId)
      {
        SendNotification(storedReviewInfo, userId);
      }

      private void UpdateReviewRepository(ReviewRepository reviewRepository, int fromEditionNo)
      {
        AddEmptyReviewEdition(reviewRepository, fromEditionNo);
      }

      private ReviewOperationResult CollectNotificationArgs(ReviewInfo storedReviewInfo, ReviewInfo sentReviewInfo)
      {
        return GetOperationResultFromRevisions(storedReviewInfo, sentReviewInfo);
      }

      private void AddNotification(Review review, ReviewInfo reviewInfo, NotificationLog notificationLog, NotificationEventType eventType)
      {
        FillEventMailItems(review, reviewInfo, notificationLog, eventType);
      }

      private bool CanModifyStatus(ReviewInfo storedReviewInfo, UserLogin user)
      {
        return IsModeratorOrReviewerOrAssignee(storedReviewInfo, user);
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
