/*
 * Serves replies from the storage's current data and sends a single reply to the service. Replies
 * for a comment come from a comment-to-replies map, with an empty list when the comment has none.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Contracts;

namespace Devart.ReviewAssistant.Store
{
	public class RepliesSynchronizer : ItemsSynchronizer<Reply>, IItemsContext<Reply>, IReplyItemContext
	{
		internal RepliesSynchronizer(SyncService storage)
			: base(storage)
		{
		}

		#region IReplyItemContext Members

		public List<Reply> GetReplies(Guid commentId)
		{
			List<Reply> result;
			if (!Storage.GetCurrentData().Replies.GetCommentToRepliesMap().TryGetValue(commentId, out result))
				result = new List<Reply>();
			return result;
		}

		#endregion

		protected override GuidItemCollection<Reply> GetItemCollection() { return this.Storage.GetCurrentData().Replies; }

		protected override OperationResult SendItemInternal(IReviewAssistantService reviewAssistantService, LoginInfo loginInfo, Reply item)
		{
			// The reply is sent as the only item of a CommentsData batch through SendComments; the
			// comment version map it returns is not used.
			CommentsData commentsData = new CommentsData()
			{
				Replies = new Reply[] { item }
			};

			Dictionary<Guid, int> commentVersionMap;
			return reviewAssistantService.SendComments(loginInfo, commentsData, out commentVersionMap);
		}
	}
}
