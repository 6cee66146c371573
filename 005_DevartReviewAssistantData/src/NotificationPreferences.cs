/*
 * Holds a user's four notification levels as a complex type, mapped into the owning table's
 * columns NotifyNewReviews, NotifyOldReviews, NotifyComments and NotifyReplies. The setters are
 * private, so outside code changes levels by assigning a new instance.
 */
using System.ComponentModel.DataAnnotations.Schema;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Data
{
  [ComplexType]
  public class NotificationPreferences
  {
    /// <summary>
    /// Default: all four levels are OnlyUserIsInvolved, and User's constructor uses this one.
    /// </summary>
    public NotificationPreferences()
    {
      NotifyNewReviews = NotificationLevel.OnlyUserIsInvolved;
      NotifyOldReviews = NotificationLevel.OnlyUserIsInvolved;
      NotifyComments = NotificationLevel.OnlyUserIsInvolved;
      NotifyReplies = NotificationLevel.OnlyUserIsInvolved;
    }

    /// <summary>
    /// Takes the levels in the order new reviews, old reviews, comments, replies.
    /// </summary>
    public NotificationPreferences(NotificationLevel notifyNewReviews, NotificationLevel notifyOldReviews, NotificationLevel notifyComments, NotificationLevel notifyReplies)
    {
      NotifyNewReviews = notifyNewReviews;
      NotifyOldReviews = notifyOldReviews;
      NotifyComments = notifyComments;
      NotifyReplies = notifyReplies;
    }

    [Column("NotifyNewReviews")]
    public NotificationLevel NotifyNewReviews { get; private set; }

    [Column("NotifyOldReviews")]
    public NotificationLevel NotifyOldReviews { get; private set; }

    [Column("NotifyComments")]
    public NotificationLevel NotifyComments { get; private set; }

    [Column("NotifyReplies")]
    public NotificationLevel NotifyReplies { get; private set; }
  }
}
