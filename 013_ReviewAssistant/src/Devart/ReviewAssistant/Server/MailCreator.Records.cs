/*
 * The MailCreator members its callers (ReviewSender, CommentSender) and its other part name, written from them:
 * the three mail builders under the callers' names, and the cached user and project records the builders read.
 */
using System;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  public sealed partial class MailCreator
  {
    internal MailQueueEntry CreateFor(ReviewOperationResult args, ReviewInfo review, ReviewInfo oldReview, Guid senderId, Guid recipientId)
    {
      return CreateReviewEmail(args, review, oldReview, senderId, recipientId);
    }

    internal MailQueueEntry CreateCommentMessage(NotificationEventType objectType, CommentNotificationLogEntry commentInfo, Guid senderId, Guid recipientId)
    {
      return CreateCommentEmail(objectType, commentInfo, senderId, recipientId);
    }

    internal MailQueueEntry CreateReplyMessage(NotificationEventType objectType, ReplyNotificationLogEntry reply, Guid senderId, Guid recipientId)
    {
      return CreateCommentReplyEmail(objectType, reply, senderId, recipientId);
    }

    /// <summary>
    /// The user's name, e-mail and notification preferences; null for an unknown user.
    /// </summary>
    private UserProperties GetUserRecord(Guid userId)
    {
      UserProperties record;
      if (!globalUserCache.TryGetValue(userId, out record))
      {
        User user = dataContext.Users.FirstOrDefault(u => u.Id == userId);
        if (user != null)
        {
          record = new UserProperties
          {
            Id = user.Id,
            DisplayName = user.FullName,
            Email = user.Email,
            Properties = new Models.NotificationPreferences
            {
              NotifyNewReviews = user.NotificationPreferences.NotifyNewReviews,
              NotifyOldReviews = user.NotificationPreferences.NotifyOldReviews,
              NotifyComments = user.NotificationPreferences.NotifyComments,
              NotifyReplies = user.NotificationPreferences.NotifyReplies
            }
          };
        }
        globalUserCache[userId] = record;
      }
      return record;
    }

    /// <summary>
    /// The project's name.
    /// </summary>
    private NotificationPreferencesCacheRecord GetReviewRecord(Guid projectId)
    {
      NotificationPreferencesCacheRecord record;
      if (!reviewUserCache.TryGetValue(projectId, out record))
      {
        record = new NotificationPreferencesCacheRecord();
        record.SetName(dataContext.Projects.Where(p => p.Id == projectId).Select(p => p.Name).FirstOrDefault() ?? string.Empty);
        reviewUserCache[projectId] = record;
      }
      return record;
    }
  }
}
