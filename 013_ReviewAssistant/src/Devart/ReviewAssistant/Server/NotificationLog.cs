/*
 * Collects the distinct ids of users who should get a mail about one event. Only users with an
 * address whose notification preferences accept that kind of event are kept, and only while a mail
 * server is configured. Members are added one at a time, either by id or from a project through a
 * filter, and the shared set ignores repeats. GetRecipients removes the skipped author before
 * returning the set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;
using SubscriptionNotificationRuleType = Devart.ReviewAssistant.Common.NotificationLevel;

namespace Devart.ReviewAssistant.Server
{
  sealed class NotificationLog
  {
    private readonly ReviewAssistantContext modelContext;
    /// <summary>
    /// Holds only accepted users; a user turned down by preferences is not stored, so a later Add
    /// call checks them again.
    /// </summary>
    private readonly HashSet<Guid> recipients = new HashSet<Guid>();
    /// <summary>
    /// Guid.Empty means that no user is excluded.
    /// </summary>
    private Guid toSkip = Guid.Empty;

    public NotificationLog(ReviewAssistantContext modelContext)
    {
      this.modelContext = modelContext;
    }

    public void SetSkipAuthor(Guid currentUserId)
    {
      this.toSkip = currentUserId;
    }

    public void AddProjectMembersWithPredicate(NotificationEventType eventType, Guid projectId, Func<User, bool> predicate)
    {
      // Only live memberships of live users with a non-empty email come from the database; the
      // predicate, a plain Func, then runs in memory on the materialised users.
      var relatedUsers = modelContext.ProjectUsers.Where(pu => pu.ProjectId == projectId && !pu.IsDeleted
          && !pu.User.IsDeleted && !string.IsNullOrEmpty(pu.User.Email)).Select(pu => pu.User);

      if (relatedUsers == null)
      {
        return;
      }
      foreach (var user in relatedUsers.ToArray())
      {
        if (predicate(user))
        {
          AddMember(user, eventType);
        }
      }
    }

    public void AddMemberForId(Guid userId, NotificationEventType eventType)
    {
      // Skips the database lookup for users already accepted.
      if (this.recipients.Contains(userId))
      {
        return; //we've probably considered this one already
      }

      var user = modelContext.Users.FirstOrDefault(u => u.Id == userId);
      if (user == null)
      {
        return; //working this bad brings unknown consequences at best :)
      }

      this.AddMember(user, eventType);
    }

    public void AddMember(User recipient, NotificationEventType eventType)
    {
      if (recipient == null || this.recipients.Contains(recipient.Id))
      {
        return;
      }
      NotificationPreferences preferences = recipient.NotificationPreferences;

      // a problem: suppose user has set preferences for some email
      // but mail server was unappropriate so he entered another
      // to resist this we check if there is no mail server
      // there is no sense to add users to our sorting list
      if (!string.IsNullOrEmpty(recipient.Email) && !string.IsNullOrEmpty(ServerSettings.Instance.MailServer))
      {
        var contactMe = false;
        // Each event type maps to one preference; an event type that matches none of these
        // branches adds nobody.
        if (eventType == NotificationEventType.ReviewAdded)
        {
          contactMe = preferences.NotifyNewReviews != SubscriptionNotificationRuleType.None;
        }
        else if (eventType == NotificationEventType.ReviewRemoved
            || eventType == NotificationEventType.ReviewUpdated)
        {
          contactMe = preferences.NotifyOldReviews != SubscriptionNotificationRuleType.None;
        }
        else if (eventType.IsCommentEvent())
        {
          contactMe = preferences.NotifyComments != SubscriptionNotificationRuleType.None;
        }
        else if (eventType.IsReplyEvent())
        {
          contactMe = preferences.NotifyReplies != SubscriptionNotificationRuleType.None;
        }

        if (contactMe)
        {
          this.recipients.Add(recipient.Id);
        }
      }
    }

    public Guid[] GetRecipients()
    {
      if (toSkip != Guid.Empty)
      {
        // The author is removed from the set itself, so the exclusion also holds for later calls.
        this.recipients.Remove(toSkip);
      }
      return this.recipients.ToArray();
    }
  }
}
