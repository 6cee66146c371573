/*
 * ActivityLogger turns a created, changed or deleted comment or reply into a LogEntry whose
 * message says what changed, and NotifyParticipants queues that entry on a NotificationBatch for
 * each user involved. Comments and reviews are read through per-logger caches keyed by id, so
 * repeated lookups in one logger reach the database once per id. CreateCommentLogEntry and
 * CreateReplyLogEntry pick the entry type from whether an old row exists and whether the new model
 * is marked deleted. Both finish in CreateLogEntry, which fills in row info. ReviewStatusQuery
 * holds the arguments of one status query and a result slot that only its own code can set.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Data = Devart.ReviewAssistant.Data;
using Models = Devart.ReviewAssistant.Models;

internal sealed partial class ReviewAssistantService : IReviewAssistantHelp, IReviewAssistantService
{
    #region Creation and processing of log entries

    private sealed partial class ActivityLogger
    {
        /// <summary>
        /// At least one of comment and oldComment must be non-null, because projectId is read from
        /// whichever is present. Users are taken from both the new and the old comment, so after a
        /// reassignment the previous and the new assignee both receive the entry. The same user may
        /// be passed more than once, for example an author who is also a reviewer.
        /// </summary>
        private void NotifyParticipants(Models.Comment comment, Data.Comment oldComment, NotificationBatch context,
            LogEntry logEntry, Review review)
        {
            Guid projectId = comment != null ? comment.ProjectId : oldComment.ProjectId;

            LogEntryType logType = logEntry.Type;
            // Only these two type groups reach every project user, and only users whose preference
            // for comments or for replies is All.
            if (ValidationHelpers.IsSpecialLogType(logType))
                context.AddAllLogUsers(logEntry, projectId, user => user.NotificationPreferences.NotifyComments == NotificationLevel.AllEvents);
            else if (ValidationHelpers.IsOtherLogType(logType))
                context.AddAllLogUsers(logEntry, projectId, user => user.NotificationPreferences.NotifyReplies == NotificationLevel.AllEvents);

            if (comment != null)
            {
                if (comment.AssigneeId != null)
                    context.AddUserLog(comment.AssigneeId.Value, logEntry);

                context.AddUserLog(comment.AuthorId, logEntry);
            }

            if (oldComment != null)
            {
                if (oldComment.AssigneeId != null)
                    context.AddUserLog(oldComment.AssigneeId.Value, logEntry);

                context.AddUserLog(oldComment.AuthorId, logEntry);
            }

            // review may be null, and then only the comment's author and assignee are added.
            if (review != null)
            {
                if (review.ModeratorId != null)
                    context.AddUserLog(review.ModeratorId.Value, logEntry);

                foreach (ReviewAssignee assignee in review.Assignees)
                    context.AddUserLog(assignee.UserId, logEntry);

                foreach (Data.Reviewer reviewer in review.Reviewers)
                    context.AddUserLog(reviewer.UserId, logEntry);

                foreach (Data.Watcher watcher in review.Watchers)
                    context.AddUserLog(watcher.UserId, logEntry);
            }

        }

        /// <summary>
        /// A missing comment is cached as null, so a second lookup for the same id returns null
        /// without querying again.
        /// </summary>
        private Data.Comment LoadComment(ReviewAssistantContext context, Guid commentId)
        {
            Data.Comment comment;

            if (!commentCache.TryGetValue(commentId, out comment))
            {
                comment = context.Comments.Where(t => t.Id == commentId).Count() > 0 ? context.Comments.Where(t => t.Id == commentId).First() : null;
                commentCache[commentId] = comment;
            }

            return comment;
        }

        private Review LoadReview(ReviewAssistantContext context, Guid reviewId)
        {
            Review review;

            if (!reviewCache.TryGetValue(reviewId, out review))
            {
                // Assignees and Reviewers are loaded eagerly with the review so that
                // NotifyParticipants can walk them.
                review = context.Reviews.Include(t => t.Assignees).Include(t => t.Reviewers).Where(t => t.Id == reviewId).Count() > 0 ?
                    context.Reviews.Include(t => t.Assignees).Include(t => t.Reviewers).Where(t => t.Id == reviewId).First() : null;
                reviewCache[reviewId] = review;
            }

            return review;
        }

        /// <summary>
        /// Returns null when an existing reply is edited but not deleted, so callers must accept a
        /// null entry. A new reply yields ReplyCreated, and an existing reply with IsDeleted set
        /// yields ReplyDeleted.
        /// </summary>
        private LogEntry CreateReplyLogEntry(ActivityContext intCtx, Guid userId, Guid? reviewId, Data.Reply replyOld, Models.Reply reply)
        {
            if (reply == null)
                throw new ArgumentNullException("reply");

            var status = String.Empty;

            LogEntryType logType;

            if (replyOld == null)
                logType = LogEntryType.ReplyCreated;
            else
            {
                if (reply.IsDeleted)
                    logType = LogEntryType.ReplyDeleted;
                else
                    return null;

                // A deleted reply is logged with its old stored text, not the text on the incoming
                // model.
                status = replyOld.Text ?? String.Empty;
            }

            string message;

            if (logType == LogEntryType.ReplyCreated)
            {
                message = string.Format("Reply created:\r\n\r\n{0}", reply.Text ?? String.Empty);
            }
            else
            {
                message = string.Format("Reply deleted:\r\n\r\n{0}", status);
            }

            return CreateLogEntry(intCtx, logType, message, userId, reply.CommentId, reviewId);
        }

        private LogEntry CreateCommentLogEntry(ActivityContext intCtx, Guid userId, Data.Comment commentOld, Models.Comment comment)
        {
            if (comment == null)
                throw new ArgumentNullException("comment");

            var text = new StringBuilder();

            // For a new comment the baseline is status New with no assignee, so only values that
            // differ from these are reported.
            CommentStatus curStatus = commentOld == null ? CommentStatus.Open : commentOld.Status;
            Guid? curAssigneeId = commentOld == null ? null : commentOld.AssigneeId;
            // For a new comment the text baseline is empty, so the text line is written whenever the
            // new text is non-empty.
            var curText = commentOld == null ? String.Empty : commentOld.Text ?? String.Empty;

            LogEntryType logType;

            if (commentOld == null)
                logType = LogEntryType.CommentCreated;
            else
                if (comment.IsDeleted)
                    logType = LogEntryType.CommentDeleted;
                else
                    logType = LogEntryType.CommentChanged;

            // deleted comment (no changes)
            if (logType == LogEntryType.CommentDeleted)
            {
                text.AppendLine("Comment deleted");
            }
            else
            {
                string ls = logType == LogEntryType.CommentCreated ? "New comment" : "Comment";
                CommentStatus newStatus = comment.Status;
                Guid? newAssigneeId = comment.AssigneeId;
                var newText = comment.Text ?? String.Empty;

                // Example: a new comment with a status other than New, assignee A and text "Fix"
                // produces three lines. They are "New comment status: …", "New comment is assigned
                // to: A's full name" and "New comment changed to:" followed by a blank line and
                // "Fix".
                if (newStatus != curStatus)
                    text.AppendLine(string.Format("{0} status: {1}",
                        ls,
                        Models.EnumDescription.GetText(newStatus)));

                if (newAssigneeId != curAssigneeId)
                {
                    string name = null;
                    if (newAssigneeId != null)
                    {
                        // If no user matches the new assignee id, the message reads "(Unassigned)"
                        // even though an id is set.
                        var users = intCtx.GetContext().Users.Where(user => user.Id == newAssigneeId.Value);
                        if (users.Count() > 0)
                            name = users.First().FullName;
                    }
                    text.AppendLine(string.Format("{0} is assigned to: {1}",
                        ls,
                        name ?? "(Unassigned)"));
                }

                if (newText != curText)
                    text.AppendLine(string.Format("{0} changed to:\r\n\r\n{1}",
                        ls,
                        newText));
            }

            // AppendLine ends every line with "\r\n" on .NET Framework, so removing two characters
            // drops only the final line break. When nothing changed, the message is empty.
            if (text.Length >= 2)
                text.Remove(text.Length - 2, 2);

            return CreateLogEntry(intCtx, logType, text.ToString(), userId, comment.Id, comment.ReviewId);
        }

        private LogEntry CreateLogEntry(ActivityContext intCtx, LogEntryType logEntryType, string message,
            Guid userId, Guid commentId, Guid? reviewId)
        {
            var logEntry = new LogEntry
            {
                Id = Guid.NewGuid(),
                Type = logEntryType,
                Message = message,
                UserId = userId,
                CommentId = commentId,
                ReviewId = reviewId
            };
            // This keeps the Modified and Version values already held by the new entry's RowInfo
            // and puts in the current user id before ApplyRowInfo runs.
            logEntry.RowInfo = new RowInfo(intCtx.GetCurrentUserId(), logEntry.RowInfo.Modified, logEntry.RowInfo.Version);
            ReviewHelpers.ApplyRowInfo(intCtx, logEntry);
            return logEntry;
        }
    }

    #endregion

    private sealed partial class ReviewStatusQuery
    {
        private readonly ReviewAssistantService host;
        private readonly LoginInfo login;
        private readonly Models.DataFilterType filterType;
        private readonly string filterValue;
        private readonly int pageIndex;
        private readonly int commentNumericId;
        /// <summary>
        /// Stays null until SetReviewStatus assigns it, and it is the only field that is not
        /// readonly.
        /// </summary>
        private ReviewStatusData reviewStatus;

        public ReviewStatusQuery(ReviewAssistantService host, LoginInfo login, Models.DataFilterType filterType,
            string filterValue, int pageIndex, int commentNumericId)
        {
            this.host = host;
            this.login = login;
            this.filterType = filterType;
            this.filterValue = filterValue;
            this.pageIndex = pageIndex;
            this.commentNumericId = commentNumericId;
        }

        /// <summary>
        /// Returns whatever SetReviewStatus last stored, or null if it has not been called.
        /// </summary>
        public ReviewStatusData GetReviewStatus2()
        {
            return reviewStatus;
        }

        private void SetReviewStatus(ReviewStatusData status)
        {
            reviewStatus = status;
        }
    }
}
