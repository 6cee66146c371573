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
		ReplyUpdated,

		// Other names callers use for the same events.
		ReviewNew = ReviewAdded,
		NewReview = ReviewAdded,
		Created = ReviewAdded,
		ReviewDelete = ReviewRemoved,
		Deleted = ReviewRemoved,
		ReviewEdit = ReviewUpdated,
		Updated = ReviewUpdated,
		// NotificationLog sends these two to the "old reviews" preference: the review events
		// other than ReviewAdded.
		CloseReview = ReviewRemoved,
		ReopenReview = ReviewUpdated,
		CommentNew = CommentAdded,
		CommentDelete = CommentRemoved,
		CommentDeleted = CommentRemoved,
		CommentEdit = CommentUpdated,
		CommentChanged = CommentUpdated,
		CommentReplyNew = ReplyAdded,
		CommentReplyDelete = ReplyRemoved,
		ReplyDeleted = ReplyRemoved,
		CommentReplyEdit = ReplyUpdated,
		ReplyChanged = ReplyUpdated
	}
}
