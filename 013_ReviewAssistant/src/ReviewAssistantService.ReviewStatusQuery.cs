/*
 * Looks up the status of a project, a review and a comment for the signed-in user, and saves a
 * review with its related rows inside one transaction. LoadReviewStatus authenticates the login,
 * finds the project from filterValue, then optionally finds the review by pageIndex and the
 * comment by commentNumericId. It records their ids and a filter type that fits the user's roles
 * and the item's state. ReviewChangeProcessor.SaveReviewInTransaction opens a data context and a
 * transaction around SaveReviewCore. SaveReviewCore snapshots the stored review, derives the
 * caller's flags from that snapshot, applies the transition and syncs child collections. It then
 * saves and maps the stored entity back into currentInfo. The context field is set only while
 * SaveReviewInTransaction runs, so SaveReviewCore and its helpers depend on being called from
 * there.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using Data = Devart.ReviewAssistant.Data;
using Models = Devart.ReviewAssistant.Models;

internal sealed partial class ReviewAssistantService : IReviewAssistantHelp, IReviewAssistantService
{
	private sealed partial class ReviewStatusQuery
	{
		public OperationResult LoadReviewStatus()
		{
			DateTime now = DateTimeHelper.Now;
			// A fresh status object is installed before any lookup, so the later ProjectId and
			// filter checks see only values set during this call.
			this.SetReviewStatus(new ReviewStatusData());
			ReviewAssistantContext context = ReviewAssistantContext.Create();
			OperationResult result;
			try
			{
				UserSession currentUser;
				Guid? sessionProjectId;
				// An authentication failure is returned unchanged, and the finally block still
				// disposes the context; sessionProjectId is not read afterwards in this method.
				OperationResult operationResult = this.host.AuthenticateUser(context, this.login, now, out currentUser, out sessionProjectId);
				if (operationResult.IsError)
				{
					result = operationResult;
				}
				else
				{
					// Every project is loaded into memory and matched here rather than in the
					// database query.
					Data.Project[] array = context.Projects.Select(t => t).ToArray<Data.Project>();
					Guid id;
					// A filterValue that parses as a Guid is matched against project ids; anything
					// else, for example "Main", leaves id empty and is matched against names
					// ignoring case.
					if (!Guid.TryParse(this.filterValue, out id))
					{
						id = Guid.Empty;
					}
					Data.Project[] array2 = array;
					int i = 0;
					// The index advances only in the no-match branches, and the first match ends
					// the loop, so the earliest matching project wins.
					while (i < array2.Length)
					{
						Data.Project project = array2[i];
						if (id != Guid.Empty)
						{
							if (project.Id == id)
							{
								this.GetReviewStatus2().ProjectId = project.Id;
								break;
							}
							i = i + 1;
						}
						else
						{
							if (project.Name.Equals(this.filterValue, StringComparison.InvariantCultureIgnoreCase))
							{
								this.GetReviewStatus2().ProjectId = project.Id;
								break;
							}
							i = i + 1;
						}
					}
					// When nothing matched, ProjectId keeps its initial value and the call reports
					// InvalidOperation.
					if (this.GetReviewStatus2().ProjectId == Guid.Empty)
					{
						result = new OperationResult(OperationResultStatus.InvalidOperation, now);
					}
					else
					{
						// pageIndex is compared with the review's NumericId, not with a position
						// in a list.
						if (this.pageIndex > 0)
						{
							IQueryable<Data.Review> reviews = from t in context.Reviews.Include(t => t.Reviewers).Include(t => t.Assignees)
							where t.NumericId == this.pageIndex
							select t;
							// Zero reviews or more than one with that numeric id give
							// InvalidOperation; this early return still runs the finally block
							// that disposes the context.
							if (reviews.Count<Data.Review>() != 1)
							{
								result = new OperationResult(OperationResultStatus.InvalidOperation, now);
								return result;
							}
							Data.Review review = reviews.FirstOrDefault<Data.Review>();
							this.GetReviewStatus2().ReviewId = review.Id;
							ReviewerStatus? userStatus = null;
							// userStatus stays null when the user is not among the reviewers, and
							// isReviewer below is derived from that null.
							foreach (Data.Reviewer current in review.Reviewers)
							{
								if (current.UserId == currentUser.UserId)
								{
									userStatus = new ReviewerStatus?(current.Status);
									break;
								}
							}
							bool isProjectModerator = currentUser.GetProjectRole(review.ProjectId) == ProjectRole.Owner;
							Guid? moderatorId = review.ModeratorId;
							Guid userId = currentUser.UserId;
							bool isReviewModerator = moderatorId.HasValue && moderatorId.GetValueOrDefault() == userId;
							bool isReviewer = userStatus.HasValue;
							bool isAssignee = review.Assignees.Any(t => t.UserId == currentUser.UserId);
							bool isAuthor = review.AuthorId == currentUser.UserId;
							bool isWatcher = review.Watchers.Any(t => t.UserId == currentUser.UserId);
							List<ReviewRole> userRoles = ReviewHelpers.BuildReviewRoles(isProjectModerator, isReviewModerator, isReviewer, isAssignee, isAuthor, isWatcher, false);
							ReviewStatus reviewState = review.Status;
							this.GetReviewStatus2().ReviewRowVersion = new int?(review.RowInfo.Version);
							// The requested filter type is kept when the review fits it; otherwise
							// GetReviewFilterType chooses one from the review state, the user's
							// roles and the user's reviewer status, and also receives the
							// requested type.
							if (ReviewFilters.IsReviewMatched(this.filterType, reviewState, userRoles, userStatus))
							{
								this.GetReviewStatus2().FilterType = this.filterType;
							}
							else
							{
								this.GetReviewStatus2().FilterType = ReviewFilters.GetReviewFilterType(reviewState, userRoles, userStatus, true, this.filterType);
							}
						}
						// The comment lookup runs after the review lookup, so a missing comment
						// yields InvalidOperation even though ReviewId and the filter type were
						// already recorded.
						if (this.commentNumericId > 0)
						{
							IQueryable<Data.Comment> queryable = from t in context.Comments
							where t.NumericId == this.commentNumericId
							select t;
							// Without a review page, only comments that have no ReviewId are
							// accepted, and the filter type is derived from comment roles. With a
							// review page, the comment only has to be unique, and the review's
							// filter type stays.
							bool flag = this.pageIndex <= 0;
							if (flag)
							{
								queryable = from t in queryable
								where t.ReviewId == null
								select t;
							}
							if (queryable.Count<Data.Comment>() != 1)
							{
								result = new OperationResult(OperationResultStatus.InvalidOperation, now);
							}
							else
							{
								Data.Comment comment = queryable.FirstOrDefault<Data.Comment>();
								this.GetReviewStatus2().CommentId = comment.Id;
								if (flag)
								{
									bool isProjectModerator2 = currentUser.GetProjectRole(comment.ProjectId) == ProjectRole.Owner;
									bool isAuthor2 = comment.AuthorId == currentUser.UserId;
									Guid? assigneeId = comment.AssigneeId;
									Guid userId = currentUser.UserId;
									List<CommentRole> userRoles2 = ReviewHelpers.BuildCommentRoles(isProjectModerator2, isAuthor2, assigneeId.HasValue && assigneeId.GetValueOrDefault() == userId, false);
									CommentStatus commentState = comment.Status;
									if (CommentFilters.IsCommentMatched(this.filterType, commentState, userRoles2))
									{
										this.GetReviewStatus2().FilterType = this.filterType;
									}
									else
									{
										// In the fallback, closed comments map to the resolved
										// filters and every other status maps to the active
										// filters. Any comment role selects the Moderate variant,
										// and no role selects the Any variant.
										bool hasRoles = userRoles2.Count > 0;
										if (comment.Status == CommentStatus.Closed)
										{
											this.GetReviewStatus2().FilterType = (hasRoles ? DataFilterType.ModerateResolvedComments : DataFilterType.AnyResolvedComments);
										}
										else
										{
											this.GetReviewStatus2().FilterType = (hasRoles ? DataFilterType.ModerateActiveComments : DataFilterType.AnyActiveComments);
										}
									}
								}
								result = new OperationResult(OperationResultStatus.NoError, now);
							}
						}
						else
						{
							result = new OperationResult(OperationResultStatus.NoError, now);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception, including one from authentication, becomes an error result
				// carrying the CantUpdateReviewState message.
				result = ReviewHelpers.CreateErrorResult(context, Resources.ErrorMessage_CantUpdateReviewState, ex, now);
			}
			finally
			{
				context.Dispose();
			}
			return result;
		}
	}
	private sealed partial class ReviewChangeProcessor
	{
		private readonly ReviewAssistantService host;
		private readonly LoginInfo login;
		private readonly ReviewInfo currentInfo;
		/// <summary>
		/// This field is non-null only between CreateWithNextCounter and the disposal in
		/// SaveReviewInTransaction.
		/// </summary>
		private ActivityContext context;
		private ProjectAccess projectState;
		public ReviewChangeProcessor(ReviewAssistantService host, LoginInfo login, ReviewInfo currentInfo)
		{
			this.host = host;
			this.login = login;
			this.currentInfo = currentInfo;
		}
		public ReviewInfo GetReviewInfo()
		{
			return this.currentInfo;
		}
		/// <summary>
		/// When currentInfo or its Review is missing, the method returns InvalidArgument. The inner
		/// catch turns SaveReviewCore failures into error results. The outer catch covers failures
		/// while creating the context, the counter or the transaction, and reports them without a
		/// context.
		/// </summary>
		public OperationResult SaveReviewInTransaction()
		{
			DateTime now = DateTimeHelper.Now;
			if (this.currentInfo == null || this.currentInfo.Review == null)
			{
				return new OperationResult(OperationResultStatus.InvalidArgument, Resources.ExceptionMessage_ReviewInfoNotSet, now);
			}
			OperationResult result;
			try
			{
				ReviewAssistantContext context = ReviewAssistantContext.Create();
				try
				{
					this.context = ReviewHelpers.CreateWithNextCounter(context, now);
					context.BeginTransaction();
					bool completed = false;
					try
					{
						this.SaveReviewCore();
						// completed becomes true only after SaveReviewCore returns, so any
						// exception makes EndTransaction receive false.
						completed = true;
						result = new OperationResult(OperationResultStatus.NoError, now);
					}
					catch (Exception ex)
					{
						result = ReviewHelpers.CreateErrorResult(context, Resources.ErrorMessage_CantChangeReview, ex, now);
					}
					finally
					{
						context.EndTransaction(completed);
					}
				}
				finally
				{
					context.Dispose();
					// The field is cleared after disposal so the processor does not keep a
					// disposed context.
					this.context = null;
				}
			}
			catch (Exception ex2)
			{
				result = ReviewHelpers.CreateErrorResult(null, Resources.ErrorMessage_CantChangeReview, ex2, now);
			}
			return result;
		}
		private void SaveReviewCore()
		{
			Models.Review review = this.currentInfo.Review;
			UserSession userSession;
			// The login is checked against the transaction's data context and timestamp before
			// anything is read or written.
			this.ThrowIfResultError(this.host.ValidateLoginContext(this.context.GetDataContext(), this.login, this.context.GetUpdatedTime(), out userSession));
			this.projectState = this.GetProjectAccess(userSession);
			Data.Review review2;
			ReviewInfo reviewInfoFromData = this.FindExistingReview(out review2);
			// A new review has its incoming status forced to Pending and its creation time
			// stamped, and a new entity is added to the context for FillReviewData to populate.
			bool flag = reviewInfoFromData == null;
			if (flag)
			{
				review.Status = ReviewStatus.Pending;
				review.RowInfo.Created = this.context.GetUpdatedTime();
				review2 = new Data.Review();
				this.context.GetDataContext().Reviews.Add(review2);
			}
			// The flags are built from the pre-change snapshot, before FillReviewData overwrites
			// the stored entity with the incoming model.
			CallerContext callerContext = this.BuildReviewFlags(userSession, reviewInfoFromData, this.projectState);
			ReviewerStatus? reviewerStatus;
			bool isWatcherAdding;
			this.ApplyReviewTransition(this.projectState, reviewInfoFromData, callerContext, out reviewerStatus, out isWatcherAdding);
			ModelMapper.FillReviewData(review2, review);
			ReviewHelpers.ApplyRowInfo(this.context, review2);
			this.SyncAssignees(review2, callerContext);
			this.SyncReviewers(review2, callerContext, reviewerStatus, isWatcherAdding);
			this.SyncWatchers(review2, callerContext);
			this.SyncRepositories(review2);
			// When the transition only adds a watcher, the incoming status is kept instead of
			// being recomputed from the synced collections.
			if (!isWatcherAdding)
			{
				review.Status = this.ComputeReviewStatus(review2);
			}
			review2.Status = review.Status;
			this.RefreshCommentRows(reviewInfoFromData, callerContext);
			// A numeric id is drawn from the counter for new reviews and for stored reviews whose
			// id is negative, so the number is written by the SaveChanges call below.
			if (reviewInfoFromData == null || review2.NumericId < 0)
			{
				review2.NumericId = ReviewHelpers.NextCounterValue();
			}
			this.context.GetDataContext().SaveChanges();
			// ProcessReviewUpdate runs after the save and receives the snapshot taken before the
			// changes, so it can compare old and new state.
			this.ProcessReviewUpdate(reviewInfoFromData, callerContext);
			if (flag)
			{
				this.currentInfo.Review.NumericId = review2.NumericId;
			}
			ReviewHelpers.MapReview(this.currentInfo, review2);
		}
		/// <summary>
		/// Looks the review up by the incoming model's Id. When none exists, both the return value
		/// and the out entity are null. Otherwise the return value is a ReviewInfo snapshot mapped
		/// from the stored entity, and the entity itself is handed back for updating.
		/// </summary>
		private ReviewInfo FindExistingReview(out Data.Review review)
		{
			ReviewInfo result = null;
			Models.Review reviewModel = null;
			review = null;
			Data.Review review2 = (from t in this.context.GetDataContext().Reviews
			where t.Id == this.currentInfo.Review.Id
			select t).FirstOrDefault<Data.Review>();
			bool flag = review2 != null;
			if (flag)
			{
				reviewModel = ModelMapper.ToReviewModel(review2);
				result = new ReviewInfo
				{
					Review = reviewModel
				};
				ReviewHelpers.MapReview(result, review2);
				review = review2;
			}
			return result;
		}
		/// <summary>
		/// For a new review, every per-review flag stays true and roles may be modified. For an
		/// existing review, the flags come from the stored reviewer, assignee and watcher id sets,
		/// so a user absent from all three sets gets false for each.
		/// </summary>
		private CallerContext BuildReviewFlags(UserSession user, ReviewInfo reviewExisted, ProjectAccess access)
		{
			bool isNew = reviewExisted == null;
			bool isReviewModerator = true;
			bool isAssignee = true;
			bool isReviewer = true;
			bool isAuthor = true;
			bool isProjectModerator = access.GetProjectRole() == ProjectRole.Owner;
			bool isWatcher = true;
			bool canModifyRoles = false;
			HashSet<Guid> hashSet = new HashSet<Guid>();
			Models.Reviewer[] array = (reviewExisted != null) ? reviewExisted.Reviewers : null;
			bool flag = array != null;
			if (flag)
			{
				Models.Reviewer[] array2 = array;
				int i = 0;
				while (i < array2.Length)
				{
					Models.Reviewer reviewer = array2[i];
					hashSet.Add(reviewer.UserId);
					i++;
				}
			}
			HashSet<Guid> hashSet2 = new HashSet<Guid>();
			Models.ReviewAssignee[] array3 = (reviewExisted != null) ? reviewExisted.Assignees : null;
			bool flag2 = array3 != null;
			if (flag2)
			{
				Models.ReviewAssignee[] array4 = array3;
				int i = 0;
				while (i < array4.Length)
				{
					Models.ReviewAssignee reviewAssignee = array4[i];
					hashSet2.Add(reviewAssignee.UserId);
					i = i + 1;
				}
			}
			HashSet<Guid> hashSet3 = new HashSet<Guid>();
			Models.Watcher[] array5 = (reviewExisted != null) ? reviewExisted.Watchers : null;
			bool flag3 = array5 != null;
			if (flag3)
			{
				Models.Watcher[] array6 = array5;
				int i = 0;
				while (i < array6.Length)
				{
					Models.Watcher watcher = array6[i];
					hashSet3.Add(watcher.UserId);
					i++;
				}
			}
			if (isNew)
			{
				canModifyRoles = true;
			}
			else
			{
				Models.Review review = this.currentInfo.Review;
				Models.Review review2 = reviewExisted.Review;
				bool isCurrentModerator = false;
				// A stored ModeratorId decides moderation by itself; only when it is empty does a
				// project moderator who is an assignee count as the current moderator.
				if (review2.ModeratorId.HasValue)
				{
					isCurrentModerator = review2.ModeratorId.HasValue && review2.ModeratorId.GetValueOrDefault() == user.UserId;
				}
				else if (access.IsModerator() && reviewExisted.Assignees != null)
				{
					foreach (Models.ReviewAssignee assignee in reviewExisted.Assignees)
					{
						if (assignee.UserId == user.UserId)
						{
							isCurrentModerator = true;
							break;
						}
					}
				}
				// At this point isReviewer, isAssignee, isAuthor and isWatcher still hold their
				// initial true values, so only the project role and isCurrentModerator vary in
				// this permission check.
				if (ReviewWorkflow.CanModifyUserRoles(ReviewHelpers.BuildReviewRoles(isProjectModerator, isCurrentModerator, isReviewer, isAssignee, isAuthor, isWatcher, false)))
				{
					canModifyRoles = true;
				}
				else
				{
					// A caller who may not modify roles cannot change the moderator, because the
					// stored ModeratorId is copied back over the incoming one.
					review.ModeratorId = review2.ModeratorId;
				}
				isAssignee = hashSet2.Contains(user.UserId);
				// This applies the same moderator rule as above but reads assignment from the
				// stored assignee set, for example a project moderator assigned to a review with
				// no ModeratorId.
				isReviewModerator = (review2.ModeratorId.HasValue && review2.ModeratorId.GetValueOrDefault() == user.UserId) || (access.IsModerator() && isAssignee);
				isReviewer = hashSet.Contains(user.UserId);
				isAuthor = (review2.AuthorId == user.UserId);
				isWatcher = hashSet3.Contains(user.UserId);
			}
			return new CallerContext(user, isReviewModerator, isAssignee, isReviewer, isAuthor, isProjectModerator, isWatcher, canModifyRoles);
		}
	}
}
