/*
 * Synchronizes comments with the service through ItemsSynchronizer, supplying the comment
 * collection of the current storage data and the call that sends one comment. It can also drop
 * every comment tied to a review, both pending new ones in the change context and stored ones,
 * reporting each stored removal as a change.
 */
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Contracts;
using System;
using System.Collections.Generic;
using Devart.Common;

namespace Devart.ReviewAssistant.Store
{
    public class CommentsSynchronizer : ItemsSynchronizer<Comment>
    {
        internal CommentsSynchronizer(SyncService syncService)
            : base(syncService)
        {
        }

        /// <summary>
        /// Removes all local comments that are subsequently added to given review as well as comments already added to the Storage.
        /// </summary>
        public void RemoveCommentsAssociatedWithReview(Guid reviewId)
        {
            // Pending new comments for the review are cancelled first through the shared change
            // context.
            ChangeContexts.Comments.CancelNewItems(e => e.ReviewId != null && e.ReviewId == reviewId);

            // Remove comments.
            Int32 index = 0;
            GuidItemCollection<Comment> comments = Storage.GetCurrentData().Comments;
            BeginUpdate();
            try
            {
                if (comments != null)
                {
                    // The index advances only when nothing is removed, because RemoveAt shifts the
                    // next item into the current slot. Example: for [A(r), B(r), C(other)], A and
                    // B are both removed at index 0, then C is kept and the loop ends.
                    while (index < comments.Count)
                    {
                        Comment comment = comments[index];
                        if (comment.ReviewId == reviewId)
                        {
                            // OnChange is called before RemoveAt, while the comment is still in
                            // the collection.
                            OnChange(new ItemChange<Comment>(comment, ItemChangeType.Removed));
                            comments.RemoveAt(index);
                        }
                        else
                            index++;
                    }
                }
            }
            finally
            {
                EndUpdate();
            }
        }


        protected override GuidItemCollection<Comment> GetItemCollection()
        {
            return Storage.GetCurrentData().Comments;
        }

        /// <summary>
        /// Wraps the single comment in CommentsData. On success it copies server-assigned numeric
        /// ids onto comments by Guid, leaving NumericId untouched for ids missing from the map or
        /// when the call fails.
        /// </summary>
        protected override OperationResult SendItemInternal(IReviewAssistantService reviewAssistantService,
            LoginInfo loginInfo, Comment item)
        {
            CommentsData comments = new CommentsData { Comments = new[] { item } };
            Dictionary<Guid, Int32> commentNumericIds;
            OperationResult result = reviewAssistantService.SendComments(loginInfo, comments, out commentNumericIds);
            if (result.IsOk && commentNumericIds != null)
            {
                foreach (Comment comment in comments.Comments)
                    if (commentNumericIds.ContainsKey(comment.Id))
                        comment.NumericId = commentNumericIds[comment.Id];
            }
            return result;
        }
    }
}
