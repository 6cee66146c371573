/*
 * Kinds of change to reviews, comments and replies that a notification can report.
 */
namespace Devart.ReviewAssistant.Common
{
	public enum NotificationEventType
	{
		ReviewAdded,
		ReviewRemoved,
		ReviewUpdated,
		CommentAdded,
		CommentRemoved,
		CommentUpdated,
		ReplyAdded,
		ReplyRemoved,
		ReplyUpdated
	}
}
