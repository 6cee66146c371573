/*
 * The MailCreator members its other part names, written from it: the cached user and project records the mail
 * builders read.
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
