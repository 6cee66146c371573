/*
 * Gives a pending change set's view of the replies to a comment: committed replies taken from the
 * parent context, with edited ones swapped for their pending versions and newly added ones
 * appended. It also counts committed and added replies apart.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
	public class RepliesChangeContext : ItemsChangeContext<Reply>, IItemsContext<Reply>, IReplyItemContext
	{
		public RepliesChangeContext(StorageChangeContext context, IItemsContext<Reply> parentContext)
			: base(context, parentContext)
		{
			// The parent must also be an IReplyItemContext, because the methods below cast it to
			// that interface; anything else is rejected here.
			if (! (parentContext is IReplyItemContext))
				throw new ArgumentException("parentContext");
		}

		#region IReplyItemContext Members

		public List<Reply> GetReplies(Guid commentId)
		{
			ChangedList changeList = (ChangedList)Items;
			// The parent's replies are copied into a new list, so substituting edited items below
			// leaves the parent's list untouched.
			List<Reply> list = new List<Reply>(((IReplyItemContext)_parentContext).GetReplies(commentId));
			for (int index = 0; index < list.Count; index++)
			{
				// Each committed reply is replaced in place by its pending edit when one exists,
				// keeping the committed order.
				Reply modifiedReply = changeList.FindModifiedItem(list[index].Id);
				if (modifiedReply != null)
					list[index] = modifiedReply;
			}

			List<Reply> addedReplies = new List<Reply>();

			foreach (Reply reply in AddedItems)
			{
				if (reply.CommentId == commentId)
					addedReplies.Add(reply);
			}

			if (addedReplies.Count > 0)
			{
				// Added replies for this comment are ordered by creation time and placed after
				// every committed one; e.g. committed [r1, r2] with added r4 (earlier) and r3
				// (later) gives [r1, r2, r4, r3].
				addedReplies.Sort(delegate(Reply left, Reply right) { return left.RowInfo.Created.CompareTo(right.RowInfo.Created); });
				list.AddRange(addedReplies);
			}

			return list;
		}

		public int GetCommitedRepliesCount(Guid commentId)
		{
			// Counts only what the parent holds, so pending additions in this context are not
			// included.
			return ((IReplyItemContext)_parentContext).GetReplies(commentId).Count;
		}

		public int GetAddedRepliesCount(Guid commentId)
		{
			int count = 0;
			foreach (Reply reply in AddedItems)
			{
				if (reply.CommentId == commentId)
					++count;
			}

			return count;
		}

		#endregion
	}
}
