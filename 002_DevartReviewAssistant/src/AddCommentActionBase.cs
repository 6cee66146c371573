/*
 * Shared helpers for actions that add review comments. A caller checks the user and any pending
 * unsaved items, then checks permissions, then builds a comment and may pre-fill its assignee.
 * CreateComment checks the user's rights and can reopen the review first. GuessAssignee takes the
 * assignee from per-file guesses stored on review editions. The action is disabled while Storage
 * is updating.
 */
using System;
using Devart.Common;
using System.Collections.Generic;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
	public abstract class AddCommentActionBase : ActionBase
	{
		protected AddCommentActionBase()
		{
		}

		protected static Comment CreateComment(Review review, Repository repository)
		{
			Project project;
			if (review == null)
			{
				project = repository.Project;
				if (project == null)
					return null;
			}
			else
			{
				project = review.Project;
				IList<ReviewRole> roles;
				ReviewerStatus? status;
				AccessHelper.GetReviewRoles(review, out roles, out status);
				if (!ReviewWorkflow.CanAddComment(roles))
				{
					MessageWindow.Show(Strings.InsufficientRights, MessageIconType.Error);
					return null;
				}
				// The roles allow commenting in general but not at the review's current status.
				// The user may reopen the review, which sets it to Pending and commits it;
				// otherwise no comment is created.
				if (!ReviewWorkflow.CanAddComment(roles, review.Status))
				{
					if (MessageWindow.ShowPromptYesNo(Strings.ReviewStatusOpenComment))
					{
						var newReview = ChangeContexts.Reviews.EditItem(review);
						newReview.Status = ReviewStatus.Pending;
						var operationResult = ChangeContexts.Reviews.CommitItem(newReview);
						if (operationResult.IsError)
						{
							ErrorHelper.ShowConnectionError(operationResult);
							return null;
						}
					}
					else
						return null;
				}
			}

			var commentType = CommentType.Comment;
			// For a review, reuse the comment type most recently chosen for it; if none is stored,
			// fall back to a plain comment.
			if (review != null && !CommentViewModel.TryGetRecentCommentType(review.Id, out commentType))
				commentType = CommentType.Comment;

			return new Comment
				{
					Text = string.Empty,
					Id = GuidHelper.NewGuid(),
					Author = Storage.Instance.CurrentUser,
					Project = project,
					Repository = repository,
					Review = review,
					Type = commentType
				};
		}

		protected static bool CheckUserAndAddedItems(CommentsViewModel comments)
		{
			if (Storage.Instance.CurrentUser == null)
			{
				MessageWindow.Show(Strings.UnknownUser, MessageIconType.Error);
				return false;
			}

			// New comments that are still empty are cancelled first, so they alone do not trigger
			// the error below.
			CheckForUncommitedEmptyComments(comments);

			if (ChangeContexts.Reviews.AddedItemsCount > 0 || ChangeContexts.Comments.AddedItemsCount > 0)
			{
				MessageWindow.Show(Strings.EmptyReviewOrComment, MessageIconType.Error);
				return false;
			}

			return true;
		}

		protected static bool CheckPermissions(Guid projectId)
		{
			if (!AccessHelper.CanAddComment(projectId))
			{
				MessageWindow.Show(Strings.AddCommentsForbidden, MessageIconType.Error);
				return false;
			}
			return true;
		}

		protected void GuessAssignee(Comment comment, string relativePath)
		{
			if (comment.Review == null || comment.Repository == null || string.IsNullOrEmpty(comment.Revision))
				return;

			var rr = comment.Review.Repositories.Find(r => r.RepositoryId == comment.RepositoryId);
			if (rr == null)
				return;

			// Finds the edition that holds the comment's revision; if no edition holds it, the
			// last edition is used.
			var i = rr.Editions.FindIndex(e => Array.IndexOf(e.Revisions.RevisionIds, comment.Revision) >= 0);
			if (i < 0)
				i = rr.Editions.Count - 1;

			Guid? guessedAssigneeId = null;
			relativePath = relativePath.ToUpperInvariant();
			// Every edition up to i that contains the file must carry the same guessed assignee,
			// otherwise nothing is set. Example: if edition 0 guesses A and edition 1 guesses A,
			// the result is A; if edition 1 guesses B or has no guess, the method returns.
			for (var j = 0; j <= i; j++)
			{
				var fi = rr.Editions[j].FileItems.Find(f => f.RelativePath.ToUpperInvariant() == relativePath);
				if (fi != null)
				{
					if (!fi.GuessedAssigneeId.HasValue)
						return;

					if ((guessedAssigneeId.HasValue) && (guessedAssigneeId != fi.GuessedAssigneeId))
						return;

					guessedAssigneeId = fi.GuessedAssigneeId;
				}
			}

			// The guess is applied only if that user is already one of the review's assignees.
			if ((guessedAssigneeId != null) && (null != comment.Review.Assignees.Find(a => a.UserId == guessedAssigneeId)))
			{
				comment.AssigneeId = guessedAssigneeId;
			}
		}

		protected override bool GetEnabledInternal()
		{
			return !Storage.Instance.IsInUpdate;
		}

		private static void CheckForUncommitedEmptyComments(CommentsViewModel comments)
		{
			if (comments == null)
				return;

			if (ChangeContexts.Comments.AddedItemsCount > 0)
			{
				List<StorageEntityViewModel<Comment>> list = new List<StorageEntityViewModel<Comment>>();
				foreach (var comment in comments.Entities)
				{
					if (comment.IsNew && comment.HasDefaultValues)
						list.Add(comment);
				}
				// Cancelled after the loop, so enumeration of Entities finishes before any
				// cancellation runs.
				list.ForEach(c => c.Cancel(true));
			}
		}
	}
}
