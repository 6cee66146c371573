/*
 * Builds the comment payload for one user from a database context. It picks project-level comments
 * (those with no review) whose status and the user's role match the filter type, then adds
 * non-deleted comments whose ReviewId is in updatedProjectIds. It then loads the replies and
 * positions of every picked comment. When filter.Version is non-negative, it also returns removal
 * lists covering changes since that version.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.ServiceModel;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using RoleDefinition = Devart.ReviewAssistant.Server.UserLogin;

namespace Devart.ReviewAssistant.Server
{
	internal sealed partial class ReviewAssistantService : IReviewAssistantService, IReviewAssistantHelp
	{
		private CommentsData GetComments(ReviewAssistantContext db, RoleDefinition roleDefinition, DataFilter filter, IList<Guid> projectIds, List<Guid> updatedProjectIds, DateTime lastReposition)
		{
			//Get comments conditionally (filtered by type). findedComments - contain Ids of all selected items
			var comments = db.Comments.Where(w => !w.IsDeleted && w.ReviewId == null && projectIds.Contains(w.ProjectId));

			bool lastCommentReached = false;
			int maxCount = Models.ReviewFilters.GetMaxItems(filter.FilterType);
			if (maxCount > 0)
			{
				comments = comments.OrderByDescending(w => w.RowInfo.Version);
				// Once updatedProjectIds holds maxCount or more ids, comments created before
				// lastReposition are skipped in the loop below.
				if (updatedProjectIds.Count >= maxCount)
					lastCommentReached = true;
			}
			List<Common.CommentStatus> statuses = Models.CommentFilters.GetStatuses(filter.FilterType);
			if (statuses != null)
				comments = comments.Where(w => statuses.Contains(w.Status));

			List<Guid> findedComments = new List<Guid>();
			List<Models.Comment> selectedItems = new List<Models.Comment>();
			foreach (var comment in comments.AsNoTracking())
			{
				var status = comment.Status;
				if (lastCommentReached && comment.RowInfo.Created < lastReposition)
					continue;

				bool roleFilter;
				// The first check matches on status alone; roleFilter reports whether the caller's
				// roles must also match.
				if (Models.CommentFilters.IsCommentMatched(filter.FilterType, status, out roleFilter))
				{
					if (roleFilter)
					{
						// The user counts as a reviewer when their role in the comment's project
						// is Member.
						bool isReviewer = roleDefinition.GetProjectRole(comment.ProjectId) == Common.ProjectRole.Member;
						bool isAuthor = comment.AuthorId == roleDefinition.CurrentUserId;
						bool isAssignee = comment.AssigneeId != null && comment.AssigneeId == roleDefinition.CurrentUserId;
						var currentRoles = ServiceUtils.GetCommentRoles(isReviewer, isAuthor, isAssignee, false);
						if (!Models.CommentFilters.IsCommentMatched(filter.FilterType, status, currentRoles))
							continue;
					}
					// The id is recorded before FilterMatches. Its replies and positions are
					// therefore still sent, and the comment is not reported as removed, even when
					// it is left out of Comments.
					findedComments.Add(comment.Id);
					if (ServiceUtils.FilterMatches(comment, filter))
					{
						selectedItems.Add(comment.ToModel());
						// Comments arrive newest version first, so the loop stops only after it
						// reaches versions at or below VersionSince. For example, with maxCount 3,
						// VersionSince 10 and versions 15, 12, 9, 8, the loop stops after 9 and
						// skips 8.
						if (maxCount > 0 && comment.RowInfo.Version <= filter.VersionSince && selectedItems.Count >= maxCount)
							break;
					}
				}
			}

			// Ids are queried chunk by chunk. Comments in these reviews skip the type, role and
			// maxCount limits.
			foreach (var idChunk in Devart.Common.ArrayHelper.GetIdChunks(updatedProjectIds))
			{
				var addedComments = db.Comments.Where(w => !w.IsDeleted && w.ReviewId != null && idChunk.Contains(w.ReviewId.Value)).AsNoTracking();
				foreach (var comment in addedComments)
				{
					findedComments.Add(comment.Id);
					if (ServiceUtils.FilterMatches(comment, filter))
						selectedItems.Add(comment.ToModel());
				}
			}
			List<Models.Reply> selectedReplies = new List<Models.Reply>();
			foreach (var idChunk in Devart.Common.ArrayHelper.GetIdChunks(findedComments))
			{
				var replies = db.Replies.Where(w => !w.IsDeleted && idChunk.Contains(w.CommentId));
				// A negative Version returns every reply. Otherwise only replies changed after
				// that version are returned.
				if (filter.Version >= 0)
					replies = replies.Where(w => w.RowInfo.Version > filter.Version);
				foreach (var item in replies.AsNoTracking())
					selectedReplies.Add(item.ToModel());
			}
			List<Models.CommentPosition> selectedPositions = new List<Models.CommentPosition>();
			foreach (var idChunk in Devart.Common.ArrayHelper.GetIdChunks(findedComments))
			{
				var positions = db.CommentPositions.Where(w => idChunk.Contains(w.CommentId));
				if (filter.Version >= 0)
					positions = positions.Where(w => w.RowInfo.Version > filter.Version);
				foreach (var item in positions.AsNoTracking())
					selectedPositions.Add(item.ToModel());
			} 
			List<Guid> updatedIds = new List<Guid>();
			List<Guid> deletedIds = new List<Guid>();
			if (filter.Version >= 0)
			{
				var tmpComments = db.Comments.Where(w => w.RowInfo.Version > filter.Version && projectIds.Contains(w.ProjectId));
				var idsInClient = new HashSet<Guid>(tmpComments.Select(w => w.Id));
				// Comments in the projects changed since Version but not picked above are reported
				// as removed. This covers both deleted comments and comments that no longer match
				// the filter.
				idsInClient.ExceptWith(findedComments);
				deletedIds = idsInClient.ToList();
				// RemovedReplies lists replies deleted since Version, restricted to the comments
				// picked above.
				foreach (var idChunk in Devart.Common.ArrayHelper.GetIdChunks(findedComments))
					updatedIds.AddRange(db.Replies.Where(w => w.RowInfo.Version > filter.Version && w.IsDeleted && idChunk.Contains(w.CommentId)).Select(w => w.Id));
			}
			return new CommentsData()
			{
				Comments = selectedItems.ToArray(),
				Positions = selectedPositions.ToArray(),
				Replies = selectedReplies.ToArray(),
				RemovedComments = deletedIds.ToArray(),
				RemovedReplies = updatedIds.ToArray()
			};
		}
	}
}
