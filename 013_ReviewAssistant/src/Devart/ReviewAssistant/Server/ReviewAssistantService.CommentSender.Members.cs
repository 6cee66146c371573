/*
 * The CommentSender members its parts call under names another part gives them, written from those callers.
 * CommentSender.Execute (Service.svc.cs) saves the comments and replies sent; parts 5 and 6 hold its data and
 * steps under other names:
 *  - azl = commentsData, azm = reviewUnreadCounterIncreasment (the numbers given to new comments, which the
 *    service returns as ResultPosition), GetRequestTime = Now, GetClientVersion = LoginInfo,
 *    GetAccessChecker = the service (its Check is the login check);
 *  - GetComment = GetCommentById, GetReview = GetReviewById, SortReplies = PrepareReviewObjectsDictionaries,
 *    ValidateChanges = ApplyCommentPositions, CollectRecipients = PrepareNotification,
 *    MarkCommentsAsRead = UpdateUserLastActivity;
 *  - SendReview, the name the service calls Handle by.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  internal sealed partial class ReviewAssistantService
  {
    private sealed partial class CommentSender
    {
      private CommentsData azl
      {
        get { return commentsData; }
      }

      private Dictionary<Guid, int> azm
      {
        get { return reviewUnreadCounterIncreasment; }
      }

      public Dictionary<Guid, int> ResultPosition
      {
        get { return ReviewUnreadCounterIncreasment; }
      }

      public OperationResult SendReview()
      {
        return Handle();
      }

      private DateTime GetRequestTime()
      {
        return Now;
      }

      private LoginInfo GetClientVersion()
      {
        return LoginInfo;
      }

      private ReviewAssistantService GetAccessChecker()
      {
        return Service;
      }

      private Comment GetComment(ReviewAssistantContext context, Guid commentId)
      {
        return GetCommentById(context, commentId);
      }

      private Review GetReview(ReviewAssistantContext context, Guid reviewId)
      {
        return GetReviewById(context, reviewId);
      }

      private void SortReplies(ReviewAssistantContext context)
      {
        PrepareReviewObjectsDictionaries(context);
      }

      private OperationResult ValidateChanges(ServerInfo serverInfo, UserLogin user)
      {
        return ApplyCommentPositions(serverInfo, user);
      }

      private void CollectRecipients(Models.Comment comment, Comment storedComment, NotificationLog notificationLog,
        NotificationEventType eventType, Review storedReview)
      {
        PrepareNotification(comment, storedComment, notificationLog, eventType, storedReview);
      }

      private void MarkCommentsAsRead(ReviewAssistantContext context, Guid userId)
      {
        UpdateUserLastActivity(context, userId);
      }
    }
  }
}
