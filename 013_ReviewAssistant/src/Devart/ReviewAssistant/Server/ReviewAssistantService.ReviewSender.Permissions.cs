/*
 * Checks and merges a review that a client has sent against the copy in the database, before it is
 * saved. LoadReview fetches the stored review that matches the id in the sent `reviewInfo` field.
 * GetPermissions works out the sender's roles against the stored reviewer, assignee and watcher
 * lists. ApplyStatusChange then settles the review status and yields a forced reviewer status and
 * a persist flag. UpdateAssignees and UpdateReviewers use that status and flag to merge the sent
 * collections into `_Project.GetContext()`. Several steps rewrite the shared `reviewInfo` in
 * place, so later steps see the corrected data.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using UserAccount = Devart.ReviewAssistant.Server.UserLogin;

namespace Devart.ReviewAssistant.Server
{

	sealed internal partial class ReviewAssistantService : IReviewAssistantHelp, IReviewAssistantService
	{

        private sealed partial class ReviewSender : HistoryActionHandler
		{
		    /// <summary>
		    /// Returns null, and sets `result` to null, when no stored review has the sent id,
		    /// which is how a new review is recognised. Otherwise it returns the deserialized
		    /// review with its extended collections and outputs the tracked entity.
		    /// </summary>
		    private ReviewInfo LoadReview(out Data.Review result)
			{
				ReviewInfo reviewInfo = null;
				Review review = null;
				result = null;
				var reviews = _Project.GetContext().Reviews;
				
				// Matches on the id of the sent review held in the `reviewInfo` field, not on any
				// argument.
				IQueryable<Data.Review> source = reviews.Where((Data.Review r) => r.Id == this.reviewInfo.Review.Id);
				if (source.Count() > 0)
				{
					result = source.First();
					review = Serializer.DeserializeReview(result);
					reviewInfo = new ReviewInfo();
					reviewInfo.Review = review;
					ServiceUtils.SetExtendedCollections(reviewInfo, result);
				}
				return reviewInfo;
			}

		    /// <summary>
		    /// Grants every role when there is no stored review. Otherwise it derives roles from
		    /// the stored lists and may overwrite the sent ModeratorId as a side effect.
		    /// </summary>
		    private ReviewPermissions GetPermissions(UserAccount user, ReviewInfo review, UserProjectRole userRole)
			{
				// These true values are what a new review gets. For a stored review each flag is
				// recomputed at the end.
				bool isModerator = true;
				bool isAssignee = true;
				bool isReviewer = true;
				bool isAuthor = true;
                // Project ownership depends only on the user's project role, not on membership in
                // this review.
                bool isProject = userRole.GetProjectRole() == ProjectRole.Owner;
				bool isWatcher = true;
				bool canModifyRoles = false;
				HashSet<Guid> reviewerIds = new HashSet<Guid>();
				Reviewer[] reviewers = (review != null) ? review.Reviewers : null;
				if (reviewers != null)
				{
					for (int i = 0; i < reviewers.Length; i++)
					{
						Reviewer reviewer = reviewers[i];
						reviewerIds.Add(reviewer.UserId);
					}
				}
				HashSet<Guid> assigneeIds = new HashSet<Guid>();
				ReviewAssignee[] reviewAssignees = (review != null) ? review.Assignees : null;
				if (reviewAssignees != null)
				{
					for (int i = 0; i < reviewAssignees.Length; i++)
					{
						ReviewAssignee reviewAssignee = reviewAssignees[i];
						assigneeIds.Add(reviewAssignee.UserId);
					}
				}
				HashSet<Guid> watcherIds = new HashSet<Guid>();
				Watcher[] watchers = (review != null) ? review.Watchers : null;
				if (watchers != null)
				{
					for (int i = 0; i < watchers.Length; i++)
					{
						Watcher watcher = watchers[i];
						watcherIds.Add(watcher.UserId);
					}
				}
				ReviewPermissions result;
				// A null stored review means the sender is creating it, so they may set roles
				// freely.
				if (review == null)
				{
					canModifyRoles = true;
					result = new ReviewPermissions(user, isModerator, isAssignee, isReviewer, isAuthor, isProject, isWatcher, canModifyRoles);
					return result;
				}
				Review storedReview = review.Review;
				Review sentReview = reviewInfo.Review;
				bool isReviewModerator = false;
				// A stored moderator wins outright. Only when none is set does a manager who is
				// listed among the stored assignees count as moderator.
				if (storedReview.ModeratorId.HasValue)
				{
					isReviewModerator = (storedReview.ModeratorId.HasValue ? (storedReview.ModeratorId.GetValueOrDefault() == user.Id) : false);
				}
				else if (userRole.IsManager() && review.Assignees != null)
				{
					ReviewAssignee[] assignees = review.Assignees;
					for (int i = 0; i < assignees.Length; i++)
					{
						ReviewAssignee assignee = assignees[i];
						if (assignee.UserId == user.Id)
						{
							isReviewModerator = true;
							break;
						}
					}
				}
				// This check runs before the reviewer, assignee, author and watcher flags are
				// narrowed below, so at this point they still hold their initial true values.
				var roles = ServiceUtils.GetReviewRoles(isProject, isReviewModerator, isReviewer, isAssignee, isAuthor, isWatcher, false);
				if (ReviewWorkflow.CanModifyUserRoles(roles))
				{
					canModifyRoles = true;
				}
				else
				{
					// Without the right to change roles, the stored moderator is copied over the
					// sent one. For example, a user who sends their own id as ModeratorId gets it
					// replaced and so does not gain moderator rights just below.
					sentReview.ModeratorId = storedReview.ModeratorId;
				}
				isAssignee = assigneeIds.Contains(user.Id);
				// Reads the possibly reset sent ModeratorId, so the moderator role follows
				// whatever survived the check above.
				isModerator = (sentReview.ModeratorId == user.Id || (userRole.IsManager() && isAssignee));
				isReviewer = reviewerIds.Contains(user.Id);
				isAuthor = (storedReview.AuthorId == user.Id);
				isWatcher = watcherIds.Contains(user.Id);
				result = new ReviewPermissions(user, isModerator, isAssignee, isReviewer, isAuthor, isProject, isWatcher, canModifyRoles);
				return result;
			}

		    /// <summary>
		    /// Rewrites the sent review in place and outputs two values for UpdateReviewers.
		    /// `forcedReviewerStatus` is a status to stamp on reviewers, and `forcePersistItem`
		    /// widens that stamping to all reviewers.
		    /// </summary>
		    private void ApplyStatusChange(UserProjectRole userRole, ReviewInfo review, ReviewPermissions permissions, out ReviewerStatus? forcedReviewerStatus, out bool forcePersistItem)
			{
				Review sentReview = reviewInfo.Review;
				Review storedReview = null;
				if (review != null)
				{
					storedReview = review.Review;
					// Nulling these collections leaves the stored repositories, editions and file
					// items untouched for senders who lack that right.
					if (!ReviewWorkflow.CanModifyFileItems(permissions.GetRoles()))
                    {
                        reviewInfo.Review.ProjectId = review.Review.ProjectId;
                        reviewInfo.Repositories = null;
                        reviewInfo.Editions = null;
                        reviewInfo.FileItems = null;
                    }
				}
				forcePersistItem = false;
				forcedReviewerStatus = null;
				if (sentReview.IsDeleted)
				{
					// Deleting a review that was never stored is a no-op.
					if (storedReview == null)
					{
						return;
					}
					if (!ReviewWorkflow.CanRemoveReview(permissions.GetRoles()))
					{
						ThrowOperationResult(OperationResultStatus.AccessDenied, "Insufficient permissions to remove the review");
					}
					// Only the deletion flag is taken from the sent data. Every other field
					// reverts to the stored values, and the child collections are dropped.
					sentReview.Assign(storedReview);
                    sentReview.IsDeleted = true;
                    reviewInfo.Repositories = null;
                    reviewInfo.Editions = null;
                    reviewInfo.FileItems = null;
                    reviewInfo.Reviewers = null;
                    forcePersistItem = true;
				}
				else
				{
					if (storedReview == null)
					{
						// A new review always starts Pending, and its reviewers are forced to
						// Pending too.
						sentReview.Status = ReviewStatus.Pending;
						forcedReviewerStatus = new ReviewerStatus?(ReviewerStatus.Pending);
						forcePersistItem = true;
						return;
					}
					// The workflow looks up a transition from the stored status to the requested
					// one for these roles. A null result means no defined transition applies.
					ReviewTransition transition = ReviewWorkflow.GetTransition(permissions.GetRoles(), storedReview.Status, sentReview.Status);
					if (transition != null)
					{
						forcePersistItem = transition.ForcedTransition;
                        forcedReviewerStatus = transition.ReviewerStatusTo;
					}
					if (forcedReviewerStatus != null)
					{
						// When the status is unchanged, or the transition is not forced,
						// persisting is forced only if every sent reviewer already has the target
						// status.
						if (reviewInfo.Reviewers != null && (sentReview.Status == storedReview.Status || !forcePersistItem))
						{
							ReviewerStatus value = forcedReviewerStatus.Value;
							forcePersistItem = reviewInfo.Reviewers.All<Reviewer>((Reviewer r) => r.Status == value);
						}
					}
					// An unchanged status can still carry a change to the sender's own reviewer
					// status. If the sender's entry in the stored list differs from the one sent,
					// the sent status becomes the forced status.
					if (sentReview.Status == storedReview.Status)
					{
						if (!forcePersistItem)
						{
							Reviewer thisUserReviewer = review.Reviewers.FirstOrDefault((Reviewer r) => r.UserId == permissions.User.Id);
							Reviewer serverUserReviewer = reviewInfo.Reviewers != null ? reviewInfo.Reviewers.FirstOrDefault((Reviewer r) => r.UserId == permissions.User.Id) : null;
							if (thisUserReviewer != null && serverUserReviewer != null && thisUserReviewer.Status != serverUserReviewer.Status)
							{
								forcedReviewerStatus = new ReviewerStatus?(serverUserReviewer.Status);
							}
						}
						return;
					}
					// Any status change needs the sender to pass IsModeratorOrReviewerOrAssignee.
					// Otherwise AccessDenied is thrown.
					if (!IsModeratorOrReviewerOrAssignee(review, permissions.User))
					{
						ThrowOperationResult(OperationResultStatus.AccessDenied, "Insufficient permissions to modify the review's status");
					}
					// A defined transition keeps the requested status along with the outputs set
					// above.
					if (transition != null)
					{
						return;
					}
					// With no defined transition, a manager who is an assignee may accept, which
					// sends reviewers to ReworkNeeded. A manager may also reopen an accepted
					// review to Pending.
					if (userRole.IsManager() && sentReview.Status == ReviewStatus.Accepted && permissions.GetRoles().Contains(ReviewRole.Assignee))
					{
						forcePersistItem = true;
						forcedReviewerStatus = new ReviewerStatus?(ReviewerStatus.ReworkNeeded);
					}
					else if (userRole.IsManager() && storedReview.Status == ReviewStatus.Accepted && sentReview.Status == ReviewStatus.Pending)
					{
						forcePersistItem = true;
					}
					else
					{
						// Any other change without a transition is silently undone.
						sentReview.Status = storedReview.Status;
					}
				}
			}

		    /// <summary>
		    /// Only moderators who send an assignee list change assignees. Rows missing from the
		    /// sent list are deleted.
		    /// </summary>
		    private void UpdateAssignees(Data.Review review, ReviewPermissions permissions)
			{
				if (reviewInfo.Assignees == null || !permissions.IsModerator())
				{
					return;
				}
                Dictionary<Guid, Data.ReviewAssignee> storedAssignees = new Dictionary<Guid, Data.ReviewAssignee>();
                var reviewAssignees = _Project.GetContext().ReviewAssignees;
				
				foreach (Data.ReviewAssignee storedAssignee in reviewAssignees.Where((Data.ReviewAssignee a) => a.ReviewId == reviewInfo.Review.Id))
				{
					storedAssignees.Add(storedAssignee.Id, storedAssignee);
				}
				// Starts with every stored id, then strikes out each sent one. For example, stored
				// {A,B} and sent {B,C} leaves A to delete and creates C.
				List<Guid> removedIds = new List<Guid>(storedAssignees.Keys);
				ReviewAssignee[] sentAssignees = reviewInfo.Assignees;
				for (int i = 0; i < sentAssignees.Length; i++)
				{
					ReviewAssignee assignee = sentAssignees[i];
					removedIds.Remove(assignee.Id);
					Data.ReviewAssignee storedItem;
					if (!storedAssignees.TryGetValue(assignee.Id, out storedItem))
					{
						storedItem = new Data.ReviewAssignee();
						storedItem.Id = assignee.Id;
						// The new row is linked through the navigation property and joins the
						// dictionary so the duplicate check sees it.
						storedItem.Review = review;
						_Project.GetContext().ReviewAssignees.Add(storedItem);
						storedAssignees.Add(assignee.Id, storedItem);
					}
					Serializer.ApplyAssignee(storedItem, assignee);
				}
				foreach (Guid current in removedIds)
				{
					storedAssignees.Remove(current);
				}
				// After removed rows leave the dictionary, two remaining rows with the same review
				// and user pair, filtered by IsCheckedAssignee, abort with ConstraintViolated
				// before anything is deleted.
				if (ServiceUtils.FindDuplicate(storedAssignees.Values, (Data.ReviewAssignee r) => new KeyValuePair<Guid, Guid>(r.ReviewId, r.UserId), IsCheckedAssignee) != null)
				{
					ThrowOperationResult(OperationResultStatus.ConstraintViolated, "The assignee item is duplicated");
				}
                _Project.GetContext().ReviewAssignees.RemoveRange(_Project.GetContext().ReviewAssignees.Where((Data.ReviewAssignee reviewAssignee) => removedIds.Contains(reviewAssignee.Id)));
			}

		    /// <summary>
		    /// Merges sent reviewers into the stored rows. Each reviewer's status comes from the
		    /// forced status, the stored row or the sent value, depending on the outputs of
		    /// ApplyStatusChange.
		    /// </summary>
		    private void UpdateReviewers(Data.Review review, ReviewPermissions permissions, ReviewerStatus? forcedReviewerStatus, bool forcePersistItem)
			{
				if (reviewInfo.Reviewers == null)
				{
					return;
				}
                Dictionary<Guid, Data.Reviewer> storedReviewers = new Dictionary<Guid, Data.Reviewer>();
                var reviewers = _Project.GetContext().Reviewers;
                
                foreach (Data.Reviewer storedItem in reviewers.Where((Data.Reviewer r) => r.ReviewId == reviewInfo.Review.Id))
                {
                    storedReviewers.Add(storedItem.Id, storedItem);
				}
				List<Guid> removedIds = new List<Guid>(storedReviewers.Keys);
				Reviewer[] sentReviewers = reviewInfo.Reviewers;
				for (int i = 0; i < sentReviewers.Length; i++)
				{
					Reviewer reviewer = sentReviewers[i];
					// `flag` true means the forced status is not applied to this reviewer. With no
					// forced status nothing is forced. Without forcePersistItem the forced status
					// reaches only the sender's own entry, and with forcePersistItem it reaches
					// every entry.
					bool flag = forcedReviewerStatus == null || (!forcePersistItem && reviewer.UserId != permissions.User.Id);
                    if (flag)
                    {
                        ReviewerStatus? num = forcedReviewerStatus;
                        // Exception to the rule above: when the forced status is Pending and the
                        // sender is among the sent assignees, reviewers stored as ResponseRequired
                        // are also reset to Pending.
                        if ((num.GetValueOrDefault() == ReviewerStatus.Pending & num != null) && storedReviewers.ContainsKey(reviewer.Id) && storedReviewers[reviewer.Id].Status == ReviewerStatus.ResponseRequired && reviewInfo.Assignees != null && reviewInfo.Assignees.Any((ReviewAssignee a) => a.UserId == permissions.User.Id))
                        {
                            flag = false;
						}
					}
					// Marks a sender who adds themselves as a reviewer, the only new row a
					// non-moderator may create.
					bool flag2 = !storedReviewers.ContainsKey(reviewer.Id) && permissions.User.Id == reviewer.UserId;
					if (!flag)
					{
						reviewer.Status = forcedReviewerStatus.Value;
					}
					removedIds.Remove(reviewer.Id);
					Data.Reviewer storedReviewer;
					if (storedReviewers.TryGetValue(reviewer.Id, out storedReviewer))
					{
						// An author who is also this reviewer, when persisting is forced and the
						// sent review is Accepted, gets ReworkNeeded instead of any other status.
						if (((permissions.IsAuthor() && reviewer.UserId == permissions.User.Id) && forcePersistItem) && reviewInfo.Review.Status == ReviewStatus.Accepted)
						{
							reviewer.Status = ReviewerStatus.ReworkNeeded;
						}
						else if (flag)
						{
							// Reviewers not covered by the forced status keep their stored status,
							// so a sent status change survives only through forcedReviewerStatus.
							reviewer.Status = storedReviewer.Status;
						}
						// For non-moderators FillReviewer is called with the stored row, then the
						// status decided above is put back so it survives that call.
						if (!permissions.IsModerator())
						{
							ReviewerStatus status = reviewer.Status;
							Serializer.FillReviewer(reviewer, storedReviewer);
							reviewer.Status = status;
						}
					}
					else
					{
						// Unknown reviewers from a non-moderator are skipped unless the sender is
						// adding themselves.
						if (!(flag2 || permissions.IsModerator()))
						{
							continue;
						}
						storedReviewer = new Data.Reviewer();
						storedReviewer.Id = reviewer.Id;
						storedReviewer.Review = review;
                        _Project.GetContext().Reviewers.Add(storedReviewer);
						storedReviewers.Add(reviewer.Id, storedReviewer);
					}
					Serializer.ApplyReviewer(storedReviewer, reviewer);
				}
				foreach (Guid current in removedIds)
				{
					storedReviewers.Remove(current);
				}
				// Duplicates are judged on the review and user pair over the rows that remain,
				// filtered by IsCheckedReviewer.
				if (ServiceUtils.FindDuplicate(storedReviewers.Values, (Data.Reviewer r) => new KeyValuePair<Guid, Guid>(r.ReviewId, r.UserId), IsCheckedReviewer) != null)
				{
					ThrowOperationResult(OperationResultStatus.ConstraintViolated, "The reviewer item is duplicated");
				}
				// Only moderators delete omitted reviewers. For anyone else the rows simply stay
				// stored.
				if (permissions.IsModerator())
                {
                    _Project.GetContext().Reviewers.RemoveRange(_Project.GetContext().Reviewers.Where((Data.Reviewer reviewer) => removedIds.Contains(reviewer.Id)));
				}
			}
		}
	}
}
