/*
 * Saves one client batch in three passes over a single database context: comments, then replies,
 * then code positions. Each pass looks up the stored row, checks the caller's project role and
 * review or comment permissions, queues log entries and notifications in a NotificationBatch, and
 * then copies the model onto a new or existing row. After comments and replies, every project they
 * touched has its revision updated once. Changes are saved only at the end, and queued
 * notifications are written after that. Any failed check returns early, so nothing is saved.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Common = Devart.ReviewAssistant.Common;
using Contracts = Devart.ReviewAssistant.Contracts;
using Models = Devart.ReviewAssistant.Models;
using Data = Devart.ReviewAssistant.Data;

internal sealed partial class ReviewAssistantService : Contracts.IReviewAssistantHelp, Contracts.IReviewAssistantService
{
	private sealed partial class ActivityLogger
	{
		public Contracts.OperationResult SaveComments()
		{
			// One timestamp is used for every Created value, for each result and for the project
			// revision updates.
			DateTime modifiedSnapshot = Common.DateTimeHelper.Now;
			// stage is reassigned before each phase so the catch block can report which phase
			// failed.
			string stage = ResourceDecoder.GetText(-1621925886);
			Data.ReviewAssistantContext context = Data.ReviewAssistantContext.Create();
			try
			{
				bool inTransaction = false;
				context.BeginTransaction();
				try
				{
					ReviewAccessContext access = new ReviewAccessContext();
					// Fills access.Target with the caller's identity and project roles, which
					// every later permission check reads.
					Contracts.OperationResult operationResult = host.ValidateLoginContext(context, loginInfo, modifiedSnapshot, out access.Target);
					if (operationResult.IsError)
						return operationResult;

					ActivityContext userSetting = ReviewHelpers.CreateWithNextCounter(context, modifiedSnapshot);
					NotificationBatch writeLogger = new NotificationBatch(context);

					// Holds the distinct projects touched by comments and replies; each gets
					// exactly one revision update at the loop further down.
					List<Guid> projectIds = new List<Guid>();
					stage = ResourceDecoder.GetText(-1621925868);
					if (commentsData.Comments != null)
					{
						foreach (Models.Comment comment in commentsData.Comments)
						{
							Common.ProjectRole projectRole = access.Target.GetProjectRole(comment.ProjectId);
							if (!Models.ProjectAccessHelper.CanModifyComments(projectRole))
								return new Contracts.OperationResult(Contracts.OperationResultStatus.AccessDenied, ResourceDecoder.GetText(-1621925657), modifiedSnapshot);

							if (!projectIds.Contains(comment.ProjectId))
								projectIds.Add(comment.ProjectId);

							// A null result means the comment is new; isNewComment below depends
							// on it.
							Data.Comment commentProto = context.Comments.Where(p => p.Id == comment.Id).FirstOrDefault();
							// The log entry may be null; in that case nothing is logged or
							// notified for this comment.
							Data.LogEntry currentLogEntry = CreateCommentLogEntry(userSetting, access.Target.UserId, commentProto, comment);

							Data.Review review = null;
							if (comment.ReviewId != null)
							{
								review = LoadReview(context, comment.ReviewId.Value);
								if (review == null)
									return new Contracts.OperationResult(Contracts.OperationResultStatus.ReviewNotExist, ResourceDecoder.GetText(-1621925677), modifiedSnapshot);
							}
							bool isNewComment = commentProto == null;

							if (currentLogEntry != null)
							{
								writeLogger.Add(currentLogEntry);
								// Orphaned comments are logged but skip the add-permission check
								// and the notifications.
								if (comment.Status != Common.CommentStatus.Orphaned)
								{
									if (review != null)
									{
										// The add-comment workflow check applies only to new
										// comments in a review; edits to existing comments go
										// through the comment-role checks further down.
										if (isNewComment)
										{
											bool isReviewer = false;
											foreach (Data.Reviewer reviewer in review.Reviewers)
											{
												if (reviewer.UserId == access.Target.UserId)
												{
													isReviewer = true;
													break;
												}
											}
											bool isAdministrator = projectRole == Common.ProjectRole.Owner;
											bool isModerator = review.ModeratorId == access.Target.UserId;
											bool isAssignee = review.Assignees.Any(access.IsAssigneeOfReview);
											bool isWatcher = review.Watchers.Any(access.IsWatchingReview);
											bool isAuthor = review.AuthorId == access.Target.UserId;
											List<Models.ReviewRole> reviewRoles = ReviewHelpers.BuildReviewRoles(isAdministrator, isModerator, isReviewer, isAssignee, isAuthor, isWatcher, false);
											if (!Models.ReviewWorkflow.CanAddComment(reviewRoles, review.Status))
												return new Contracts.OperationResult(Contracts.OperationResultStatus.AccessDenied, ResourceDecoder.GetText(-1621925701), modifiedSnapshot);
										}
									}

									NotifyParticipants(comment, commentProto, writeLogger, currentLogEntry, review);

									// Every author of a non-deleted reply on the stored comment
									// also gets this log entry.
									if (commentProto != null && commentProto.Replies != null)
									{
										foreach (Data.Reply reply in commentProto.Replies)
										{
											if (reply.IsDeleted)
												continue;
											writeLogger.Add(reply.Author, currentLogEntry);
										}
									}
								}
							}

							Data.Comment commentDb = isNewComment ? new Data.Comment() : commentProto;
							// Numbers are given to new comments and to existing ones still
							// carrying a negative NumericId; for example, an existing comment sent
							// with -1 gets the next counter value, and numericIds records the pair
							// under its Id.
							if (isNewComment || comment.NumericId < 0)
							{
								comment.NumericId = ReviewHelpers.NextCounterValue();
								numericIds.Add(comment.Id, comment.NumericId);
							}

							if (isNewComment)
							{
								comment.RowInfo.Created = modifiedSnapshot;
								context.Comments.Add(commentDb);
							}
							else
							{
								// An existing comment may not be moved to another review or in or
								// out of one.
								if (comment.ReviewId != commentProto.ReviewId)
								{
									return new Contracts.OperationResult(Contracts.OperationResultStatus.ReviewIdModified,
										ResourceDecoder.GetText(-1621925525), modifiedSnapshot);
								}

								// Because && binds tighter than ||, a comment with no review
								// treats a project administrator as moderator; a comment in a
								// review treats only the review's moderator that way.
								bool isModerator = review == null && projectRole == Common.ProjectRole.Owner ||
									review != null && review.ModeratorId == access.Target.UserId;
								bool isAssignee = commentProto.AssigneeId == access.Target.UserId ||
									review != null && review.Assignees.Any(access.MatchesReviewAssignee);
								bool isReviewer = false;

								if (review != null)
								{
									foreach (Data.Reviewer reviewer in review.Reviewers)
									{
										if (reviewer.UserId == access.Target.UserId)
										{
											isReviewer = true;
											break;
										}
									}
								}
								List<Common.CommentRole> permissions = ReviewHelpers.BuildCommentRoles(
										isModerator,
										commentProto.AuthorId == access.Target.UserId,
										isAssignee,
										isReviewer
								);

								// For a comment outside a review, a status or assignee change
								// gives every reply and position of that comment a new RowInfo
								// with a fresh project revision, so those rows also carry the
								// change.
								if (comment.ReviewId == null)
								{
									if (commentProto.Status != comment.Status || commentProto.AssigneeId != comment.AssigneeId)
									{
										foreach (Data.Reply reply in context.Replies.Where(p => p.CommentId == comment.Id))
											reply.RowInfo = new Data.RowInfo(reply.RowInfo, userSetting.UpdateProjectRevision());

										foreach (Data.CommentPosition commentPosition in context.CommentPositions.Where(p => p.CommentId == comment.Id))
											commentPosition.RowInfo = new Data.RowInfo(commentPosition.RowInfo, userSetting.UpdateProjectRevision());
									}
								}

								// Changes to assignee, text or defect flag need CanModifyComment;
								// status changes are checked separately against the from and to
								// states.
								if (comment.AssigneeId != commentProto.AssigneeId ||
									comment.Text != commentProto.Text ||
									comment.HasDefect != commentProto.HasDefect )
								{
									//check permissions if assignee or text was modified
									if (!Models.CommentWorkflow.CanModifyComment(permissions))
									{
										return new Contracts.OperationResult(Contracts.OperationResultStatus.AccessDenied, ResourceDecoder.GetText(-1621925548), modifiedSnapshot);
									}
								}

								Common.CommentStatus currentStatus = commentProto.Status;
								if (comment.Status != currentStatus)
								{
									if (!Models.CommentWorkflow.CanDoTransition(permissions, currentStatus, comment.Status, comment.HasDefect))
										return new Contracts.OperationResult(Contracts.OperationResultStatus.AccessDenied, ResourceDecoder.GetText(-1621925629), modifiedSnapshot);
								}
							}

							// Data is copied only after every check for this comment has passed. A
							// later failure in the batch still returns before SaveChanges, so
							// these edits are never saved.
							ModelMapper.FillCommentData(commentDb, comment);
							ReviewHelpers.ApplyRowInfo(userSetting, commentDb);
						}
					}
					stage = ResourceDecoder.GetText(-1621925431);

					if (commentsData.Replies != null)
					{
						foreach (Models.Reply reply in commentsData.Replies)
						{
							// A reply must point to a stored comment. The parent's RowInfo is
							// renewed so that its revision moves with each reply.
							Data.Comment refComment = LoadComment(context, reply.CommentId);
							if (refComment == null)
								return new Contracts.OperationResult(Contracts.OperationResultStatus.ItemNotExist, ResourceDecoder.GetText(-1621925413), modifiedSnapshot);

							refComment.RowInfo = new Data.RowInfo(refComment.RowInfo, userSetting.UpdateProjectRevision());

							Guid projectId = refComment.ProjectId;
							if (!projectIds.Contains(projectId))
								projectIds.Add(projectId);

							Data.Reply replyDb = context.Replies.Where(p => p.Id == reply.Id).FirstOrDefault();

							Common.ProjectRole projectRole = access.Target.GetProjectRole(projectId);
							// True when the sent AuthorId is not the caller or the stored reply
							// belongs to someone else. For example, editing another user's stored
							// reply needs CanModifyAnyReply on top of CanModifyComments.
							bool isOtherAuthor = reply.AuthorId != access.Target.UserId ||
								replyDb != null && replyDb.AuthorId != access.Target.UserId;
							if (!Models.ProjectAccessHelper.CanModifyComments(projectRole) || (
								isOtherAuthor && !Models.ProjectAccessHelper.CanModifyAnyReply(projectRole)))
							{
								return new Contracts.OperationResult(Contracts.OperationResultStatus.AccessDenied, ResourceDecoder.GetText(-1621925469), modifiedSnapshot);
							}
							Data.LogEntry currentLogEntry = CreateReplyLogEntry(userSetting, access.Target.UserId, refComment.ReviewId, replyDb, reply);
							if (currentLogEntry != null)
							{
								writeLogger.Add(currentLogEntry);

								Data.Review review = null;
								if (refComment.ReviewId != null)
									review = LoadReview(context, refComment.ReviewId.Value);

								// A null model comment is passed here because only the stored
								// parent comment is at hand.
								NotifyParticipants(null, refComment, writeLogger, currentLogEntry, review);

								foreach (Data.Reply replyProto in refComment.Replies)
								{
									if (!replyProto.IsDeleted)
										writeLogger.Add(replyProto.Author, currentLogEntry);
								}
							}

							Data.Reply replyToUpdate = replyDb ?? new Data.Reply();
							// Only a new reply gets its Created time stamped and is added to the
							// context.
							if (replyDb == null)
							{
								reply.RowInfo.Created = modifiedSnapshot;
								context.Replies.Add(replyToUpdate);
							}
							ModelMapper.FillReplyData(replyToUpdate, reply);
							ReviewHelpers.ApplyRowInfo(userSetting, replyToUpdate);
						}
					}

					// If any project revision update reports an error, the whole batch is
					// abandoned before SaveChanges.
					foreach (Guid projectId in projectIds)
					{
						Contracts.OperationResult updateResult = ReviewHelpers.UpdateProjectRevision(context, projectId, modifiedSnapshot);
						if (updateResult.IsError)
							return updateResult;
					}
					stage = ResourceDecoder.GetText(-1621925274);

					if (commentsData.Positions != null)
					{
						foreach (Models.CommentPosition position in commentsData.Positions)
						{
							// Positions are processed after the project revision loop, so their
							// projects are never added to projectIds.
							Data.Comment comment = LoadComment(context, position.CommentId);
							if (comment == null)
								return new Contracts.OperationResult(Contracts.OperationResultStatus.ItemNotExist, ResourceDecoder.GetText(-1621925413), modifiedSnapshot);

							Guid projectId = comment.ProjectId;
							if (!Models.ProjectAccessHelper.CanModifyComments(access.Target.GetProjectRole(projectId)))
							{
								return new Contracts.OperationResult(Contracts.OperationResultStatus.AccessDenied, ResourceDecoder.GetText(-1621925258), modifiedSnapshot);
							}

							// A stored position is identified by the pair of comment Id and
							// revision string.
							IQueryable<Data.CommentPosition> samePositions = context.CommentPositions.Where(p => p.CommentId == position.CommentId && p.Revision == position.Revision);
							bool notExists = samePositions.Count() == 0;
							bool needsUpdate = notExists;
							if (!needsUpdate)
							{
								// Compares the incoming Modified time with that of the first
								// matching stored row.
								bool isNewer = position.RowInfo.Modified > samePositions.First().RowInfo.Modified;
								needsUpdate = isNewer;
							}

							if (needsUpdate)
							{
								Data.CommentPosition commentPosDbProto = notExists ?
									new Data.CommentPosition() : samePositions.First();

								if (notExists)
								{
									position.RowInfo.Created = modifiedSnapshot;
									context.CommentPositions.Add(commentPosDbProto);
								}
								else
								{
									// The stored row is turned back into a model and given the
									// incoming RowInfo, so the equality test compares only the
									// position data.
									Models.CommentPosition oldModel = ModelMapper.ToCommentPositionModel(commentPosDbProto);
									oldModel.RowInfo.Assign(position.RowInfo);
									// If nothing but row metadata differs, the write is skipped,
									// so neither the row nor the comment revision changes.
									if (oldModel.MemberwiseEquals(position))
										commentPosDbProto = null;
								}

								if (commentPosDbProto != null)
								{
									ModelMapper.FillCommentPositionData(commentPosDbProto, position);
									ReviewHelpers.ApplyRowInfo(userSetting, commentPosDbProto);
									// A position that was actually written also renews its
									// comment's RowInfo and revision.
									comment.RowInfo = new Data.RowInfo(comment.RowInfo, userSetting.UpdateProjectRevision());
								}
							}
						}
					}

					// Entities are saved before writeLogger.WriteAll, so log entries and
					// notifications are written only after SaveChanges succeeds.
					context.SaveChanges();
					stage = ResourceDecoder.GetText(-1621925362);

					writeLogger.WriteAll();
					// inTransaction becomes true only when every step through WriteAll has
					// succeeded; any early return or exception leaves it false for EndTransaction.
					inTransaction = true;

					return new Contracts.OperationResult(Contracts.OperationResultStatus.Success, modifiedSnapshot);
				}
				finally
				{
					context.EndTransaction(inTransaction);
				}
			}
			catch (Exception ex)
			{
				// Any exception, including one from EndTransaction, becomes an error result that
				// carries the last stage text.
				return ReviewHelpers.BuildErrorResult(context, ResourceDecoder.GetText(-1621925353), ex, modifiedSnapshot, stage);
			}
			finally
			{
				// context is disposed on every path, after the transaction has ended.
				if (context != null)
					context.Dispose();
			}
		}
	}
}
