/*
 * Saves a batch of comment and reply forms from azl inside one database transaction, then queues
 * notification mail for what changed. Execute checks access, then applies each comment form and
 * each reply form to the stored rows, checking project and workflow rights as it goes. It records
 * a notification log entry for each change it will report. It then bumps the synchronization
 * counter of each touched project, validates, saves and commits. Only after a commit does the
 * finally block hand each log entry to SendNotifications, which writes mail rows through a second
 * context of its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using AccessChecker = Devart.ReviewAssistant.Server.UserLogin;
using Comment = Devart.ReviewAssistant.Data.Comment;
using Reply = Devart.ReviewAssistant.Data.Reply;
using Review = Devart.ReviewAssistant.Data.Review;
using RowInfo = Devart.ReviewAssistant.Data.RowInfo;

namespace Devart.ReviewAssistant.Server
{
	internal sealed partial class ReviewAssistantService : IReviewAssistantService, IReviewAssistantHelp
	{
		private sealed partial class CommentSender : HistoryActionHandler
		{
			protected override OperationResult Execute()
			{
				// Names the current stage; the outer catch passes it to ServiceUtils.HandleError
				// so a failure reports where it happened.
				string step = "checking access";
				using (var ctx = ReviewAssistantContext.Create())
				{
					try
					{
						// Set only after SaveChanges succeeds; the finally block uses it both to
						// end the transaction and to decide whether any notification is sent.
						bool transactionCommitted = false;
						var logEntries = new List<NotificationLogEntry>();
						var mailQueueEntryNumericIdGenerator = ServiceUtils.GetServerInfo(ctx, GetRequestTime());
						// Declared outside the inner try so the finally block can pass the acting
						// user to SendNotifications.
						Guid authorId = Guid.Empty;
						// The transaction opens before the access check, so every early return
						// below still passes through the finally block, which ends it with
						// transactionCommitted false.
						ctx.BeginTransaction();

						try
						{
							AccessChecker accessChecker;
							var checkAccess = GetAccessChecker().Check(ctx, GetClientVersion(), GetRequestTime(), out accessChecker);
							if (checkAccess.IsError)
								return checkAccess;

							authorId = accessChecker.CurrentUserId;

							var affectedProjects = new List<Guid>();

							SortReplies(ctx);

							step = "processing comments";
							if (azl.Comments != null)
								foreach (var commentForm in azl.Comments)
								{
									var projectRole = accessChecker.GetProjectRole(commentForm.ProjectId);
									if (!ProjectAccessHelper.CanModifyComments(projectRole))
										return new OperationResult(OperationResultStatus.ConstraintViolated,
											Resources.InsufficientRights, GetRequestTime());
									
									// Each project is kept once, so the counter loop after the
									// replies updates it once however many forms touch it.
									if (!affectedProjects.Contains(commentForm.ProjectId))
										affectedProjects.Add(commentForm.ProjectId);
									
									var comment = GetComment(ctx, commentForm.Id);

									Review review = null;
									if (commentForm.ReviewId != null)
									{
										review = GetReview(ctx, commentForm.ReviewId.Value);
										if (review == null)
											return new OperationResult(OperationResultStatus.DataNotFound,
												Resources.ReviewIsAbsent, GetRequestTime());
									}

									// True when no stored comment has the form's Id, so the form
									// creates a comment instead of editing one.
									var mustBeNew = comment == null;

									// Only forms whose status is not Open get a notification
									// entry. A new comment placed on a review with such a status
									// must also pass the review workflow check below.
									if (commentForm.Status != CommentStatus.Open)
									{
										if (review != null && mustBeNew)
										{
											var anyReviewer = review.Reviewers.FirstOrDefault(x => x.UserId == accessChecker.CurrentUserId);

											var isModerator = projectRole == ProjectRole.Owner;
											var isReviewTeamMember = review.ModeratorId == accessChecker.CurrentUserId;
											var isReviewAssignee = review.Assignees.Any(x => x.UserId == accessChecker.CurrentUserId);
											var isReviewWatcher = review.Watchers.Any(x => x.UserId == accessChecker.CurrentUserId);
											var isReviewAuthor = review.AuthorId == accessChecker.CurrentUserId;

											var roles = ServiceUtils.GetReviewRoles(
												isModerator,
												isReviewTeamMember,
												anyReviewer != null,
												isReviewAssignee,
												isReviewAuthor, 
												isReviewWatcher, 
												false);

											if (!ReviewWorkflow.CanAddComment(roles, review.Status))
												return new OperationResult(OperationResultStatus.ConstraintViolated,
													Resources.InsufficientRights, GetRequestTime());
										}

										// The snapshot copies the stored values before
										// ModelConverter.ToComment writes the form onto the same
										// entity. This lets the log entry compare old and new
										// values.
										var data = (comment != null) ? ToComment(comment) : null;
										logEntries.Add(new CommentNotificationLogEntry(commentForm, data, review));
									}
									
									var editedComment = mustBeNew
														? new Comment() 
														: comment;
									
									// A new comment, or a form sent with a negative NumericId such
									// as -1, gets a number from ServiceUtils.GenerateRevision. azm
									// records it against the comment Id.
									if (mustBeNew || commentForm.NumericId < 0)
									{
										commentForm.NumericId = ServiceUtils.GenerateRevision();
										azm.Add(commentForm.Id, commentForm.NumericId);
									}

									if (mustBeNew)
									{
										// Set on the form, not the entity, because the form is
										// copied onto editedComment at the end of this iteration.
										commentForm.RowInfo.Created = GetRequestTime();
										ctx.Comments.Add(editedComment);
									}
									else
									{
										// Equals compares the nullable review ids. Moving a
										// comment between reviews, into one or out of one is
										// rejected.
										if (!Equals(commentForm.ReviewId, comment.ReviewId))
											return new OperationResult(OperationResultStatus.AccessDenied,
												Resources.TransferringCommentToAnotherReview, GetRequestTime());

										// Without a review, the project owner may edit. With a
										// review, only the review moderator may.
										var isEditor =
											(review == null && projectRole == ProjectRole.Owner) ||
												(review != null && review.ModeratorId == accessChecker.CurrentUserId);

										var isAssignee = comment.AssigneeId == accessChecker.CurrentUserId ||
											(review != null && review.Assignees.Any(x => x.UserId == accessChecker.CurrentUserId));

										bool isReveiewer = review != null && review.Reviewers.Any(x => x.UserId == accessChecker.CurrentUserId);

										var roles = ServiceUtils.GetCommentRoles(
											isEditor, 
											comment.AuthorId == accessChecker.CurrentUserId,
											isAssignee,
											isReveiewer);
										
										// For a comment outside any review, a change of status or
										// assignee gives each of its replies and positions a new
										// RowInfo with a fresh number from the generator.
										if (commentForm.ReviewId == null
											&& (commentForm.Status != comment.Status || !Equals(commentForm.AssigneeId, comment.AssigneeId)))
										{
											var replies = ctx.Replies.Where(x => x.CommentId == commentForm.Id);
											foreach (var item in replies)
												item.RowInfo = new RowInfo(item.RowInfo, mailQueueEntryNumericIdGenerator.Generate());

											var positions = ctx.CommentPositions.Where(x => x.CommentId == commentForm.Id);
											foreach (var item in positions)
												item.RowInfo = new RowInfo(item.RowInfo, mailQueueEntryNumericIdGenerator.Generate());
										}

										// Changes to assignee, text or type need modify rights. A
										// status-only change skips this and is checked by
										// CanDoTransition alone. For example, Open to Closed with
										// nothing else changed goes straight to CanDoTransition
										// with HasDefect.
										if (!Equals(commentForm.AssigneeId, comment.AssigneeId)
											|| commentForm.Text != comment.Text
											|| commentForm.Type != comment.Type)
										{
											if (!CommentWorkflow.CanModifyComment(roles))
												return new OperationResult(OperationResultStatus.ConstraintViolated,
												                           Resources.InsufficientRights, GetRequestTime());
										}
										
										if (commentForm.Status != comment.Status
											&& !CommentWorkflow.CanDoTransition(roles, comment.Status,
											                                   commentForm.Status, commentForm.HasDefect))
											return new OperationResult(OperationResultStatus.ConstraintViolated,
											                           Resources.InsufficientRights, GetRequestTime());
									}

									// The form is applied only after every check has passed. Its
									// RowInfo is then resolved with the shared generator.
									ModelConverter.ToComment(editedComment, commentForm);
									ServiceUtils.ResolveAndSetRowInfo(mailQueueEntryNumericIdGenerator, editedComment);
								}

							step = "processing replies";
							if (azl.Replies != null)
								foreach (var replyForm in azl.Replies)
								{
									// A reply must point to a comment that GetComment can find.
									// Otherwise the whole batch stops with DataNotFound.
									var comment = GetComment(ctx, replyForm.CommentId);
									if (comment == null)
										return new OperationResult(OperationResultStatus.DataNotFound,
											Resources.CommentNotFound, GetRequestTime());
									// Each reply gives its parent comment a new RowInfo, even when
									// the comment form itself was not sent.
									comment.RowInfo = new RowInfo(comment.RowInfo, mailQueueEntryNumericIdGenerator.Generate());

									var projectId = comment.ProjectId;
									if (!affectedProjects.Contains(projectId))
										affectedProjects.Add(projectId);

									var projectRole = accessChecker.GetProjectRole(projectId);
									// Writers need comment rights. A reply whose form names
									// another author also needs the right to modify any reply.
									if (!ProjectAccessHelper.CanModifyComments(projectRole)
										|| (replyForm.AuthorId != accessChecker.CurrentUserId
										    && !ProjectAccessHelper.CanModifyAnyReply(projectRole)))
										return new OperationResult(OperationResultStatus.ConstraintViolated,
											Resources.InsufficientRights, GetRequestTime());

									var reply = ctx.Replies.FirstOrDefault(x => x.Id == replyForm.Id);
									Review review = null;
									if (comment.ReviewId != null)
										review = GetReview(ctx, comment.ReviewId.Value);
									
									// Unlike comments, every reply form gets a notification entry.
									// The old reply is snapshotted before ToReply overwrites it.
									logEntries.Add(new ReplyNotificationLogEntry(comment, replyForm, (reply != null) ? ToReply(reply) : null, review));
									
									var entity = (reply == null) ? new Reply() : reply;
									if (reply == null)
									{
										replyForm.RowInfo.Created = GetRequestTime();
										ctx.Replies.Add(entity);
									}
									ModelConverter.ToReply(entity, replyForm);
									ServiceUtils.ResolveAndSetRowInfo(mailQueueEntryNumericIdGenerator, entity);
								} // foreach: replies

							// Runs after every form is applied. The first failing update returns,
							// and the transaction ends uncommitted.
							foreach (var projectId in affectedProjects)
							{
								var upd = ServiceUtils.UpdateSynchronizationCounter(ctx, projectId, GetRequestTime());
								if (upd.IsError)
									return upd;
							}
								
							step = "saving";
							// Runs after all forms are applied and before SaveChanges; an error
							// here returns without saving.
							var validation = ValidateChanges(mailQueueEntryNumericIdGenerator, accessChecker);
							if (validation.IsError)
								return validation;
							ctx.SaveChanges();

							transactionCommitted = true;
							// This runs after transactionCommitted is set, so the finally block
							// sends notifications even if this call throws.
							MarkCommentsAsRead(ctx, authorId);

							return new OperationResult(OperationResultStatus.Ok, GetRequestTime());
						} // try: other
						finally
						{
							// This runs on every exit from the inner try, including each early
							// return with an error result.
							ctx.EndTransaction(transactionCommitted);
							if (transactionCommitted)
							{
								step = "updating comment statistics";
								foreach (var logEntry in logEntries)
								{
									try
									{
										// Each entry uses its own call and a fresh number from the
										// generator. A failure for one entry does not stop the
										// rest.
										SendNotifications(logEntry, authorId, mailQueueEntryNumericIdGenerator.GetTimestamp(), mailQueueEntryNumericIdGenerator.Generate());
									}
									catch (Exception)
									{
										// The data is already committed; a notification that cannot be queued does not change the result.
									}
								}
							}
						}
					} // try: common
					catch (Exception exception)
					{
						return ServiceUtils.HandleError(ctx, Resources.CommentSaveError, exception, GetRequestTime(), step);
					}
				} // using: ctx
			} // Execute

			/// <summary>
			/// Builds a detached Comment with the source's property values. It serves as the old
			/// side of a notification, since the tracked entity is overwritten afterwards.
			/// </summary>
			private Comment ToComment(Comment from)
			{
				return new Comment
				{
					Assignee = from.Assignee,
					AssigneeId = from.AssigneeId,
					Author = from.Author,
					AuthorId = from.AuthorId,
					Id = from.Id,
					IsDeleted = from.IsDeleted,
					NumericId = from.NumericId,
					Positions = from.Positions,
					Project = from.Project,
					ProjectId = from.ProjectId,
					Replies = from.Replies,
					Repository = from.Repository,
					RepositoryId = from.RepositoryId,
					Review = from.Review,
					ReviewId = from.ReviewId,
					Revision = from.Revision,
					RowInfo = from.RowInfo,
					Status = from.Status,
					Text = from.Text,
					Type = from.Type,
				};
			}

			/// <summary>
			/// Same snapshot for a reply, taken before ModelConverter.ToReply changes the stored
			/// entity.
			/// </summary>
			private Reply ToReply(Reply from)
			{
				return new Reply
				{
					Author = from.Author,
					AuthorId = from.AuthorId,
					Comment = from.Comment,
					CommentId = from.CommentId,
					Id = from.Id,
					IsDeleted = from.IsDeleted,
					RowInfo = from.RowInfo,
					Text = from.Text,
				};
			}

			/// <summary>
			/// Turns one log entry into mail queue rows, using a context separate from the
			/// committed one. The author is skipped as a recipient. All mails from one call share
			/// the given timestamp and rowVersion in their RowInfo.
			/// </summary>
			private void SendNotifications(NotificationLogEntry logEntry, Guid authorId, DateTime timestamp, int rowVersion)
			{
				using (var ctx = ReviewAssistantContext.Create())
				{
					var mailCreator = new MailCreator(ctx);
					var notificationLog = new NotificationLog(ctx);
					notificationLog.SetSkipAuthor(authorId);

					// Stays CommentAdded for a comment entry with no old comment, that is, a newly
					// created one.
					var eventType = NotificationEventType.CommentAdded;
					var commentEntry = logEntry as CommentNotificationLogEntry;
					var replyEntry = logEntry as ReplyNotificationLogEntry;

					if (commentEntry != null)
					{
						if (commentEntry.GetOldComment() != null)
						{
							if (commentEntry.GetNewComment().IsDeleted)
							{
								eventType = NotificationEventType.CommentRemoved;
							}
							else
							{
								eventType = NotificationEventType.CommentUpdated;
								// On an update, authors of the old comment's replies that are not
								// deleted are also added as members for this event.
								if (commentEntry.GetOldComment().Replies != null)
									foreach (var reply in commentEntry.GetOldComment().Replies)
									{
										if (!reply.IsDeleted)
											notificationLog.AddMember(reply.Author, eventType);
									}
							}
						}
						CollectRecipients(commentEntry.GetNewComment(), commentEntry.GetOldComment(), notificationLog, eventType, commentEntry.GetReview());
					}

					if (replyEntry != null)
					{
						// Order matters: a missing old reply gives ReplyAdded, then deletion gives
						// ReplyRemoved, then changed text gives ReplyUpdated. A reply that is
						// neither new, deleted nor changed in text keeps the CommentAdded default.
						if (replyEntry.GetOldReply() == null)
							eventType = NotificationEventType.ReplyAdded;
						else if (replyEntry.GetNewReply().IsDeleted)
							eventType = NotificationEventType.ReplyRemoved;
						else if (replyEntry.GetNewReply().Text != replyEntry.GetOldReply().Text)
							eventType = NotificationEventType.ReplyUpdated;
						// Passes null as the new comment and the reply's parent comment as the old
						// one.
						CollectRecipients(null, replyEntry.GetComment(), notificationLog, eventType, replyEntry.GetReview());
					}

					foreach (var recipientId in notificationLog.GetRecipients())
					{
						MailQueueEntry mail = null;
						// An entry is either a comment entry or a reply entry, so one branch
						// builds the mail. A null mail from the creator adds no row.
						if (commentEntry != null)
							mail = mailCreator.CreateCommentEmail(eventType, commentEntry, authorId, recipientId);
						if (replyEntry != null)
							mail = mailCreator.CreateCommentReplyEmail(eventType, replyEntry, authorId, recipientId);
						if (mail != null)
						{
							mail.RowInfo = new RowInfo(timestamp, timestamp, rowVersion);
							ctx.MailQueueEntries.Add(mail);
						}
					}

					// A single save writes every queued mail for this entry.
					ctx.SaveChanges();
				}
			}
		}
	}
}
