/*
 * Builds notification e-mails for review, comment and reply events and wraps each one in a
 * MailQueueEntry. Each public creator first calls CreateEmpailCreationInfoWithHeader to look up
 * the recipient and sender and set default mail fields. It then fills in the subject, the email
 * type, template names and HTML fragments made by GetReviewerRow, GetAnchorHtml and the diff
 * helpers, plus a link from CreateMailUrl. CreateMailQueueEntry renders the body last through
 * EmailCreationHelper.GetStyleContent, so every Mail field must be set before that call. The
 * server URL is cached in one static field for all instances, and each instance holds its own
 * Guid-keyed record dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using NotifycationService = Devart.ReviewAssistant.Server.ReviewOperationResult;
using CommentNotificationInfo = Devart.ReviewAssistant.Server.CommentNotificationLogEntry;
using CommentReplyNotificationInfo = Devart.ReviewAssistant.Server.ReplyNotificationLogEntry;

namespace Devart.ReviewAssistant.Server
{
	public sealed partial class MailCreator {
		/// <summary>
		/// Computed on the first GetServerUrl call and then shared by every instance; nothing
		/// resets it, so later changes to ServerSettings.Instance.Url are not seen.
		/// </summary>
		private static string serverUrl;
		/// <summary>
		/// Truncate splits on these so that multi-line text collapses onto one line.
		/// </summary>
		private static readonly char[] newLineCharacters = new [] {'\r', '\n'};

		private readonly ReviewAssistantContext dataContext;

		/// <summary>
		/// Holds NotificationPreferencesCacheRecord entries by Guid; this is the record type
		/// GetReviewRecord returns for a project id, and its name feeds subjects and links.
		/// </summary>
		private readonly Dictionary<Guid, NotificationPreferencesCacheRecord> reviewUserCache = new Dictionary<Guid, NotificationPreferencesCacheRecord>();

		// Cache user's email and status of notification preferences that don't depend on review
		private readonly Dictionary<Guid, UserProperties> globalUserCache = new Dictionary<Guid, UserProperties>();

		/// <summary>
		/// Only stores the context; both dictionaries start empty for each new instance.
		/// </summary>
		public MailCreator(ReviewAssistantContext context) {
			this.dataContext = context;
		}

		private static string GetServerUrl() {
			if (serverUrl == null) {
				string url = ServerSettings.Instance.Url;
				if (url.Contains("localhost")) {
					try {
						url = url.Replace("://localhost", string.Concat("://", Dns.GetHostEntry("localhost").HostName));
					}
					catch (SocketException) { 
					}
				}
				// When there is no "://", the whole string is kept and only gets the https prefix.
				int index = url.IndexOf("://");
				if (index >= 0) {
					url = url.Substring(index + 3);
				}
				serverUrl = "https://" + url.TrimEnd('/');
			}
			return serverUrl;
		}

		/// <summary>
		/// Lists assignees, the moderator and reviewers, marking what changed, and then picks a
		/// template from the event type and flags. oldReview is dereferenced whenever a change flag
		/// is set, so callers must supply it in those cases. The reference id of the entry is the
		/// review's Id.
		/// </summary>
		public MailQueueEntry CreateReviewEmail(
			NotifycationService notifycationService, 
			ReviewInfo review, 
			ReviewInfo oldReview, 
			Guid senderId, 
			Guid recipientId) {
			EmailCreationInfo info = this.CreateEmpailCreationInfoWithHeader(recipientId, senderId);
			NotificationPreferencesCacheRecord project = this.GetReviewRecord(review.Review.ProjectId);
			// Review mails use this fixed Intro value, while comment and reply mails use .xsl
			// template names.
			info.Mail.Intro = "review/";

			StringBuilder builder = new StringBuilder();
			this.AppendAssigneesDiff(notifycationService, review, oldReview, builder);
			// The current moderator comes first, marked as a new value when the moderator changed;
			// the previous moderator follows, marked as an old value, but only if there was one.
			if (review.Review.ModeratorId.HasValue) {
				builder.Append(this.GetReviewerRow("Moderator:", review.Review.ModeratorId.Value, 
					notifycationService.IsModeratorChanged ? ReviewerStatusClass.String : ReviewerStatusClass.None, null));
				if (notifycationService.IsModeratorChanged) {
					if (oldReview.Review.ModeratorId.HasValue) {
						builder.Append(this.GetReviewerRow(string.Empty, oldReview.Review.ModeratorId.Value, ReviewerStatusClass.Span, null));
					}
				}
			}
			this.AppendReviewersDiff(notifycationService, review, oldReview, builder);

			info.Mail.Body = builder.ToString();
			info.Mail.AdditionalBody = string.Empty;
			info.Mail.ProjectName = project.GetName();
			info.Mail.SubjectIdentifier = review.Review.Title;
			// Subject has the form "Project review: Title", capped by GetSubject.
			info.SetSubject(GetSubject(project.GetName(), review.Review.Title));

			// The template file name goes into Mail.Title. For updates the flags are checked in a
			// fixed order (initial comment, opened, closed, reviewer added, reviewers changed),
			// and the first true one wins. Unknown event types fall back to the Dummy type and a
			// placeholder subject.
			switch (notifycationService.ObjectType) {
				case NotificationEventType.ReviewAdded:
					info.SetEmailType(EmailType.ReviewNotification);
					info.Mail.Title = "email-distribution.xsl";
					break;
				case NotificationEventType.ReviewUpdated:
					info.SetEmailType(EmailType.ReviewNotification);
					if (notifycationService.IsAfterInitialCommentAdded) {
						info.Mail.Title = "discussion-create.xsl";
					} else if (notifycationService.IsAfterReviewOpened) {
						info.Mail.Title = "discussion-reopen.xsl";
					} else if (notifycationService.IsAfterReviewClosed) {
						info.Mail.Title = "discussion-close.xsl";
					} else if (notifycationService.IsAfterReviewerAdded) {
						info.Mail.Title = "discussion-reviewer-add.xsl";
					} else if (notifycationService.IsAfterReviewersChanged) {
						info.Mail.Title = "discussion-reviewer-change.xsl";
						// The saved marker is added only in the reviewers-changed branch; every
						// other branch leaves AdditionalBody empty.
						if (notifycationService.IsAfterReviewSaved) {
							info.Mail.AdditionalBody = string.Format(@"<span class=""increased-size reference-comment"">{0}</span>", "-saved");
						}
					} else  {
						info.Mail.Title = "default.xsl";
					}
					break;
				case NotificationEventType.ReviewRemoved:
					info.SetEmailType(EmailType.ReviewNotification);
					info.Mail.Title = "review-status.xsl";
					break;
				default:
					info.SetEmailType(EmailType.Dummy);
					info.SetSubject("Dummy Subject");
					break;
			}

			// Removed reviews get no link, so MailUrl keeps the empty string set in the header.
			// Otherwise the link points to the review with no comment anchor, because the comment
			// id passed is 0.
			if (notifycationService.ObjectType != NotificationEventType.ReviewRemoved) {
				info.Mail.MailUrl = CreateMailUrl(project.GetName(), review.Review.NumericId, 0);
			}
			return CreateMailQueueEntry(senderId, recipientId, review.Review.Id, info);
		}

		/// <summary>
		/// The reference id and subject come from the review when the comment belongs to one.
		/// Otherwise the project id is used, and the comment text itself becomes the subject,
		/// collapsed onto one line and capped at 256 characters.
		/// </summary>
		public MailQueueEntry CreateCommentEmail(NotificationEventType objectType, CommentNotificationInfo commentInfo, Guid senderId, Guid recipientId) {
			EmailCreationInfo info = this.CreateEmpailCreationInfoWithHeader(recipientId, senderId);

			string relativePath = commentInfo.Comment.RelativePath;
			string projectName = this.GetReviewRecord(commentInfo.Comment.ProjectId).GetName();
			string reviewTitle = string.Empty;
			Guid referenceId = commentInfo.Comment.ProjectId;

			if (commentInfo.Review != null) {
				reviewTitle = commentInfo.Review.Title;
				referenceId = commentInfo.Review.Id;
				info.SetSubject(GetSubject(projectName, reviewTitle));
			}
			else {
				info.SetSubject(GetSubject(projectName, commentInfo.Comment.Text));
			}

			info.SetEmailType(EmailType.CommentNotification);
			info.Mail.Intro = "project-comment.xsl";

			// Unknown event types switch to the Dummy type and overwrite the subject chosen above.
			switch (objectType) {
				case NotificationEventType.CommentAdded:
					info.Mail.Title = "New comment:";
					break;
				case NotificationEventType.CommentUpdated:
					info.Mail.Title = "Comment edited:";
					break;
				case NotificationEventType.CommentRemoved:
					info.Mail.Title = "Comment deleted:";
					break;
				default:
					info.SetEmailType(EmailType.Dummy);
					info.SetSubject("Dummy Subject");
					break;
			}

			// Both stay null when there is no old comment, so GetCommentDiffText shows just the
			// current text with no type change.
			string oldCommentText = null;
			CommentType? oldCommentType = null;
			if (commentInfo.OldComment != null) {
				oldCommentText = commentInfo.OldComment.Text;
				oldCommentType = commentInfo.OldComment.Type;
			}
			info.Mail.AdditionalBody = this.GetCommentDiffText(commentInfo.Comment.Text, oldCommentText, commentInfo.Comment.Type, oldCommentType);
			StringBuilder builder = new StringBuilder();

			if (commentInfo.Comment.AssigneeId.HasValue)  {
				// True only when an old comment exists and its assignee differs from the current
				// one, including an old assignee that was null. The new assignee is then marked as
				// a new value, and the old one is listed only if it had a value.
				bool isUserAssigneeInOldComment = commentInfo.OldComment != null  && (
					commentInfo.OldComment.AssigneeId != commentInfo.Comment.AssigneeId);

				builder.AppendLine(this.GetReviewerRow("Assigned to:", commentInfo.Comment.AssigneeId.Value, isUserAssigneeInOldComment ? 
					ReviewerStatusClass.String : ReviewerStatusClass.None, null));
				if (isUserAssigneeInOldComment) {
					if (commentInfo.OldComment.AssigneeId.HasValue) {
						builder.AppendLine(this.GetReviewerRow(string.Empty, commentInfo.OldComment.AssigneeId.Value, ReviewerStatusClass.Span, null));
					}
				}
			}

			// The path is HTML-encoded here because GetAnchorHtml inserts values as they are.
			if (!string.IsNullOrEmpty(relativePath)) {
				builder.AppendLine(this.GetAnchorHtml("Attached file", WebUtility.HtmlEncode(relativePath)));
			}

			// For updates OldComment is dereferenced here, so callers must supply it with
			// CommentUpdated.
			if (objectType == NotificationEventType.CommentUpdated && commentInfo.Comment.Status != commentInfo.OldComment.Status) {
				builder.AppendLine(this.GetStatusLine(commentInfo.Comment, commentInfo.OldComment));
			}

			info.Mail.Body = builder.ToString();

			info.Mail.ProjectName = projectName;
			info.Mail.SubjectIdentifier = reviewTitle;
			// Project-level comments pass review id 0, so the link is ".../review/Project#c5" with
			// no review segment.
			if (objectType != NotificationEventType.CommentRemoved) {
				info.Mail.MailUrl = CreateMailUrl(projectName, commentInfo.Review != null ? commentInfo.Review.NumericId : 0, commentInfo.Comment.NumericId);
			}
			return CreateMailQueueEntry(senderId, recipientId, referenceId, info);
		}


		/// <summary>
		/// Same flow as CreateCommentEmail, except that Body stays empty and all content goes into
		/// AdditionalBody. Event types other than the three reply events keep the empty Title from
		/// the header and the CommentNotification type; they do not fall back to Dummy.
		/// </summary>
		internal MailQueueEntry CreateCommentReplyEmail(
				NotificationEventType objectType, 
				CommentReplyNotificationInfo reply, 
				Guid senderId, 
				Guid recipientId) {

			EmailCreationInfo info = this.CreateEmpailCreationInfoWithHeader(recipientId, senderId);
			string projectName = this.GetReviewRecord(reply.Comment.ProjectId).GetName();
			string reviewTitle = string.Empty;
			Guid referenceId = reply.Comment.ProjectId;

			if (reply.Review != null) {
				reviewTitle = reply.Review.Title;
				referenceId = reply.Review.Id;
				info.SetSubject(GetSubject(projectName, reviewTitle));
			}
			else {
				info.SetSubject(GetSubject(projectName, reply.Comment.Text));
			}

			info.SetEmailType(EmailType.CommentNotification);
			info.Mail.Intro = "comment-reply.xsl";

			if (objectType == NotificationEventType.ReplyAdded) {
				info.Mail.Title = "New reply:";
			}
			else if (objectType == NotificationEventType.ReplyUpdated) {
				info.Mail.Title = "Reply edited:";
			}
			else if (objectType == NotificationEventType.ReplyRemoved) {
				info.Mail.Title = "Reply deleted:";
			}

			// The parent comment text is encoded here and shown under Strings.CommentCaption,
			// followed by the reply fragment, which does its own encoding.
			info.Mail.AdditionalBody = string.Format(@"<div class=""increased-size comment-reply-text""><span class=""user-id reference-user"">{0}</span> {1}</div>{2}", Strings.CommentCaption, 
				WebUtility.HtmlEncode(reply.Comment.Text), this.GetReplyText(objectType, reply));
			info.Mail.Body = string.Empty;

			info.Mail.ProjectName = projectName;
			info.Mail.SubjectIdentifier = reviewTitle;
			if (objectType != NotificationEventType.ReplyRemoved) {
				info.Mail.MailUrl = CreateMailUrl(projectName, reply.Review != null ? reply.Review.NumericId : 0, reply.Comment.NumericId);
			}
			return CreateMailQueueEntry(senderId, recipientId, referenceId, info);
		}

		/// <summary>
		/// The class names let the templates style removed values apart from added ones; text is
		/// inserted without encoding, so callers pass text that is already safe HTML.
		/// </summary>
		private static string GetOldValueHtml(string text) {
			return string.Format(@"<span class=""{0}"">{1}</span>", Strings.OldValueClassName, text);
		}

		private static string GetNewValueHtml(string text) {
			return string.Format(@"<span class=""{0}"">{1}</span>", Strings.NewValueClassName, text);
		}

		/// <summary>
		/// A fresh Guid is made for each entry; the body is rendered here, so the info must be
		/// complete when this is called.
		/// </summary>
		private static MailQueueEntry CreateMailQueueEntry(Guid senderId, Guid recipientId, Guid referenceId, EmailCreationInfo info) {
			return new MailQueueEntry {
				Id = Guid.NewGuid(),
				RecipientId = recipientId,
				SenderId = senderId,
				ReferenceId = referenceId,
				Subject = info.GetSubject(),
				Body = BuildEmailBody(info),
			};
		}

		/// <summary>
		/// Empty entries are dropped, so runs of line breaks become one space. For example,
		/// "a\r\n\r\nb" with a limit of 2 becomes "a b" and is then cut to "a ". The text is cut
		/// only after joining, so the limit applies to the single-line form.
		/// </summary>
		private static string Truncate(string text, int maximumLength) {
			string[] tokens = text.Split(newLineCharacters, StringSplitOptions.RemoveEmptyEntries);
			text = string.Join(" ", tokens);
			if (text.Length > maximumLength) {
				text = text.Remove(maximumLength);
			}
			return text;
		}

		/// <summary>
		/// Mail.Style must be rendered before the final Body template, which reads it.
		/// SeparatorStyle is rendered only when Mail holds a non-empty "DotSeparator" value;
		/// otherwise it keeps the empty string set in the header.
		/// </summary>
		private static string BuildEmailBody(EmailCreationInfo info) {
			string style = EmailCreationHelper.GetStyleContent(info.GetEmailType(), info.Mail);
			info.Mail.Style = style;

			string dotSeparatorText;
			if (info.Mail.TryGetValue("DotSeparator", out dotSeparatorText) 
					&& !string.IsNullOrEmpty(dotSeparatorText)) {
				string separatorStyle = EmailCreationHelper.GetStyleContent(EmailType.DotSeparatorStyle, info.Mail);
				info.Mail.SeparatorStyle = separatorStyle;
			}
			return  EmailCreationHelper.GetStyleContent(EmailType.Body, info.Mail);
		}

		private static string CreateMailUrl(string projectName, int reviewId, int commentId) {
			string result = string.Format(CultureInfo.InvariantCulture, "{0}/review/{1}", GetServerUrl(), Uri.EscapeDataString(projectName));
			if (reviewId > 0) {
				result += "/" + reviewId;
			}
			if (commentId > 0) {
				result += "#c" + commentId;
			}
			return result;
		}

		/// <summary>
		/// The project name is capped at 128 characters before the whole subject is capped at 256,
		/// so a long name cannot push the identifier out entirely. Both steps also collapse line
		/// breaks.
		/// </summary>
		private static string GetSubject(string projectName, string subjectIdentifier) {
			return Truncate(string.Format("{0} review: {1}", Truncate(projectName, 128), subjectIdentifier), 256);
		}

		/// <summary>
		/// Writes the old value line first and then the new one, each HTML-encoded and ended by a
		/// line break.
		/// </summary>
		private static void AppendStatusLines(string text, string oldText, StringBuilder builder) {
			builder.AppendLine(string.Format("Old Status: {0}", WebUtility.HtmlEncode(oldText)));
			builder.AppendLine(string.Format("New Status: {0}", WebUtility.HtmlEncode(text)));
		}

		/// <summary>
		/// A closed Question comment shows as "Reading Completed" instead of its status
		/// description; both values are wrapped as an old/new pair under one caption.
		/// </summary>
		private string GetStatusLine(Models.Comment comment, Data.Comment oldComment) {
			string oldText = this.IsInformationalReviewComment(oldComment.Type, oldComment.Status) 
				? "Reading Completed" : Models.EnumDescription.GetText<CommentStatus>(oldComment.Status);
			string newText = this.IsInformationalReviewComment(comment.Type, comment.Status) 
				? "Reading Completed" : Models.EnumDescription.GetText<CommentStatus>(comment.Status);
			return this.GetAnchorHtml("Comment status changed", GetOldValueHtml(oldText) + " " + GetNewValueHtml(newText));
		}

		/// <summary>
		/// True only when the type is Question and the status is Closed; other Question statuses
		/// use the normal status text.
		/// </summary>
		private bool IsInformationalReviewComment(CommentType commentType, CommentStatus commentStatus) {
			return commentType == CommentType.Question && commentStatus == CommentStatus.Closed;
		}

		/// <summary>
		/// For updates OldReply is dereferenced to show the old and new text; any other event shows
		/// just the encoded reply text in a styled span.
		/// </summary>
		private string GetReplyText(NotificationEventType objectType, CommentReplyNotificationInfo reply) {
			StringBuilder builder = new StringBuilder();
			if (objectType == NotificationEventType.ReplyUpdated) {
				AppendStatusLines(reply.Reply.Text, reply.OldReply.Text, builder);
			} else {
				builder.AppendLine(string.Format(@"<span class=""increased-size reference-comment"">{0}</span>", WebUtility.HtmlEncode(reply.Reply.Text)));
			}
			return builder.ToString();
		}

		/// <summary>
		/// The caption is plural when there is more than one current assignee, and only the first
		/// row shows it. If the review has no current assignees, the caption is still unused, so
		/// the first removed assignee gets it. Removed assignees come after current ones and are
		/// marked as old values.
		/// </summary>
		private void AppendAssigneesDiff(NotifycationService notifycationService, ReviewInfo review, ReviewInfo oldReview, StringBuilder builder) {
			string prefix = (review.Assignees.Length > 1) ? "Assignees:" : "Assignee:";
			foreach (Models.ReviewAssignee assignee in review.Assignees) {
				ReviewerStatusClass status = ReviewerStatusClass.None;
				if (notifycationService.IsAssigneesChanged && !oldReview.Assignees.Any(a => a.UserId == assignee.UserId)) {
					status = ReviewerStatusClass.String;
				}
				builder.Append(this.GetReviewerRow(prefix, assignee.UserId, status, null));
				prefix = string.Empty;
			}

			if (notifycationService.IsAssigneesChanged) {
				foreach (Models.ReviewAssignee assignee in oldReview.Assignees) {
					if (!review.Assignees.Any(a => a.UserId == assignee.UserId)) {
						builder.Append(this.GetReviewerRow(prefix, assignee.UserId, ReviewerStatusClass.Span, null));
					}
				}
			}
		}

		/// <summary>
		/// When either change flag is set, each reviewer is matched to the old list by UserId. A
		/// reviewer with no match is marked as new, and a matched reviewer whose status changed
		/// gets old/new status HTML. New reviews show no status text at all. Removed reviewers are
		/// listed after the current ones with their old status.
		/// </summary>
		private void AppendReviewersDiff(NotifycationService notifycationService, ReviewInfo review, ReviewInfo oldReview, StringBuilder builder) {
			string prefix = (review.Reviewers.Length > 1) ? "Reviewers:" : "Reviewer:";
			foreach (Models.Reviewer reviewer in review.Reviewers) {
				bool isStatusChanged = false;
				string statusText = Models.EnumDescription.GetText<ReviewerStatus>(reviewer.Status);
				if (notifycationService.IsAfterReviewersChanged || notifycationService.IsReviewerListChanged) {
					Models.Reviewer oldReviewer = oldReview.Reviewers.Where (rev => rev.UserId == reviewer.UserId).FirstOrDefault();
					isStatusChanged = (oldReviewer == null);
					if (!isStatusChanged && oldReviewer.Status != reviewer.Status) {
						statusText = this.GetStatusString(reviewer.Status, oldReviewer.Status);
					}
				}

				if (notifycationService.ObjectType == NotificationEventType.ReviewAdded) {
					statusText = null;
				}
				builder.Append(this.GetReviewerRow(prefix, reviewer.UserId, 
					isStatusChanged ? ReviewerStatusClass.String : ReviewerStatusClass.None, statusText));
				prefix = string.Empty;
			}
			if (notifycationService.IsReviewerListChanged) {
				foreach (Models.Reviewer oldReviewer in oldReview.Reviewers) {
					if (!review.Reviewers.Any(reviewer => reviewer.UserId == oldReviewer.UserId)) {
						builder.Append(this.GetReviewerRow(prefix, oldReviewer.UserId, ReviewerStatusClass.Span, 
							Models.EnumDescription.GetText<ReviewerStatus>(oldReviewer.Status)));
					}
				}
			}
		}

		/// <summary>
		/// Builds the old-value span, a space, and then the new-value span from the enum
		/// descriptions.
		/// </summary>
		private string GetStatusString<T>(T status, T oldStatus) where T : struct {
			string statusText = Models.EnumDescription.GetText<T>(oldStatus);
			string text = Models.EnumDescription.GetText<T>(status);
			return GetOldValueHtml(statusText) + " " + GetNewValueHtml(text);
		}

		/// <summary>
		/// The heading word depends on the type: Defect gives "Issue", Question gives
		/// "Informational review", and anything else gives "Comment". A changed type adds an
		/// old/new type prefix. For example, a Defect adds "Issue with &lt;Defect
		/// description&gt;&lt;br/&gt;". Text that changed from a non-empty old value is shown as
		/// old/new lines; otherwise the current text is shown encoded.
		/// </summary>
		private string GetCommentDiffText(string text, string oldText, CommentType type, CommentType? oldType) {
			string suffix = "Comment";
			if (type == CommentType.Defect) {
				suffix = "Issue";
			}
			else if (type == CommentType.Question) {
				suffix = "Informational review";
			}

			StringBuilder builder = new StringBuilder();
			if (oldType.HasValue && type != oldType) {
				builder.Append(string.Format("Old Type: {0}<br/><span class=\"bold-font\">New Type:</span> ", 
					Models.EnumDescription.GetText<CommentType>(oldType.Value)));
			}
			if (type != CommentType.Comment) {
				builder.Append(string.Format("{0} with {1}<br/>", suffix, Models.EnumDescription.GetText<CommentType>(type)));
			}

			if (!string.IsNullOrEmpty(oldText) && text != oldText) {
				AppendStatusLines(text, oldText, builder);
			} else {
				builder.AppendLine(string.Format(@"<span class=""increased-size reference-comment"">{0}</span>", WebUtility.HtmlEncode(text)));
			}
			return builder.ToString();
		}

		/// <summary>
		/// Every string field starts empty and the type starts as Dummy, so each creator overwrites
		/// only what it needs. A sender that is not found leaves the sender name and email empty,
		/// and a null email becomes an empty string.
		/// </summary>
		private EmailCreationInfo CreateEmpailCreationInfoWithHeader(Guid recipientId, Guid senderId) {
			UserProperties recipientInfo = this.GetUserRecord(recipientId);
			EmailCreationInfo info = new EmailCreationInfo();
			info.SetSubject("Dummy Subject");
			info.SetUserRecord(recipientInfo);
			info.SetEmailType(EmailType.Dummy);
			info.Mail.Version = InstallInfoHelper.ReviewAssistantVersion;
			info.Mail.Title = string.Empty;
			info.Mail.SenderName = string.Empty;
			info.Mail.SenderEmail = string.Empty;
			info.Mail.Intro = string.Empty;
			info.Mail.MailUrl = string.Empty;
			info.Mail.SeparatorStyle = string.Empty;
			info.Mail.BatchHeader = string.Empty;
			info.Mail.ServerUrl = Strings.ServerUrl;

			UserProperties senderInfo = this.GetUserRecord(senderId);
			if (senderInfo != null) {
				info.Mail.SenderName = senderInfo.DisplayName;
				info.Mail.SenderEmail = senderInfo.Email ?? string.Empty;
			}

			info.SetUserRecord(recipientInfo);
			info.SetSenderRecord(senderInfo);
			return info;
		}

		/// <summary>
		/// Shorthand for a plain row with no change marker and no status text.
		/// </summary>
		private string GetReviewerRow(string caption, Guid userId) {
			return this.GetReviewerRow(caption, userId, ReviewerStatusClass.None, null);
		}

		/// <summary>
		/// Returns an empty string when no user record is found, so that person is left out of the
		/// list. The marker picks the caption class: String maps to the new-value class, Span to
		/// the old-value class, and None to "reviewers-caption". The name and email are encoded,
		/// but the status text is not, because it may already hold spans from GetStatusString.
		/// </summary>
		private string GetReviewerRow(string caption, Guid userId, ReviewerStatusClass statusClass, string reviewerStatusText) {
			UserProperties userInfo = this.GetUserRecord(userId);
			if (userInfo != null) {
				string captionClassName = "reviewers-caption";
				if (statusClass == ReviewerStatusClass.String) {
					captionClassName = Strings.NewValueClassName;
				} else if (statusClass == ReviewerStatusClass.Span) {
					captionClassName = Strings.OldValueClassName;
				}

				RowProperties properties = new RowProperties();
				properties.SetCaption(caption);
				properties.SetDisplayName(WebUtility.HtmlEncode(userInfo.DisplayName));
				properties.SetEmail(WebUtility.HtmlEncode(userInfo.Email ?? string.Empty));
				properties.SetReviewerStatusText(reviewerStatusText ?? string.Empty);
				properties.SetCaptionClassName(captionClassName);
				return EmailCreationHelper.GetStyleContent(EmailType.Property, properties);
			}
			return string.Empty;
		}

		/// <summary>
		/// Adds a colon to the caption and inserts the value unchanged, so callers encode any user
		/// text first.
		/// </summary>
		private string GetAnchorHtml(string name, string value) {
			KeyValueProperties properties = new KeyValueProperties();
			properties.SetCaption(name + ":");
			properties.SetValue(value);
			return EmailCreationHelper.GetStyleContent(EmailType.KeyValue, properties);
		}

		/// <summary>
		/// Plain holder for a user's id, display name, notification preferences and email; the
		/// email may be null, and callers replace null with an empty string.
		/// </summary>
		private sealed class UserProperties {
			private Guid id;
			private string displayName;
			private Models.NotificationPreferences properties;
			private string email;

			public UserProperties() {
			}

			public Guid Id {
				get { return this.id; }
				set { this.id = value; }
			}

			public string DisplayName {
				get { return this.displayName; }
				set { this.displayName = value; }
			}

			public Models.NotificationPreferences Properties {
				get { return this.properties; }
				set { this.properties = value; }
			}

			public string Email {
				get { return this.email; }
				set { this.email = value; }
			}
		}

		/// <summary>
		/// The id, project, numeric id and title are fixed at construction; the moderator can be
		/// set later, and both id lists start empty and are filled through the lists themselves.
		/// </summary>
		private sealed class ReviewCacheRecord {
			public ReviewCacheRecord(Guid id, Guid projectId, int numericId, string title) {
				this.Id = id;
				this.ProjectId = projectId;
				this.NumericId = numericId;
				this.Title = title;
				this.ReviewerIds = new List<Guid>();
				this.AssigneeIds = new List<Guid>();
			}

			public Guid Id {
				get;
				private set;
			}
			public Guid ProjectId {
				get;
				private set;
			}
			public int NumericId {
				get;
				private set;
			}
			public string Title {
				get;
				private set;
			}
			public Guid? ModeratorId {
				get;
				set;
			}
			public List<Guid> ReviewerIds {
				get;
				private set;
			}
			public List<Guid> AssigneeIds {
				get;
				private set;
			}
		}

		/// <summary>
		/// Carries the Mail property bag together with the subject, email type and the recipient
		/// and sender records; the Mail instance is created once and never replaced.
		/// </summary>
		private sealed class EmailCreationInfo {
			private readonly MailProperties mail;
			private EmailType emailType;
			private UserProperties userRecord;
			private UserProperties senderRecord;
			private string subject;

			public EmailCreationInfo() {
				this.mail = new MailProperties();
			}

			public MailProperties Mail {
				get { return mail; }
			}

			public string GetSubject() {
				return subject;
			}
			public void SetSubject(string value) {
				subject = value;
			}

			public EmailType GetEmailType() {
				return emailType;
			}
			public void SetEmailType(EmailType value) {
				emailType = value;
			}
			public UserProperties GetUserRecord() {
				return userRecord;
			}
			public void SetUserRecord(UserProperties value) {
				userRecord = value;
			}

			public UserProperties GetSenderRecord() {
				return senderRecord;
			}

			public void SetSenderRecord(UserProperties value) {
				senderRecord = value;
			}
		}

		/// <summary>
		/// Read-only after construction; the argument author fills AuthorId, authorId fills
		/// Recepient, and titleOrText fills Title.
		/// </summary>
		private sealed class EmailCreationInfo2 {
			public EmailCreationInfo2(Guid reviewId, Guid? moderatorId, Guid author, Guid? authorId, int numericReviewId, string titleOrText, 
					CommentType type, CommentStatus status, string oldText) {
				this.ReviewId = reviewId;
				this.ModeratorId = moderatorId;
				this.AuthorId = author;
				this.Recepient = authorId;
				this.NumericReviewId = numericReviewId;
				this.Title = titleOrText;
				this.Type = type;
				this.OldText = oldText;
				this.Status = status;
			}

			public Guid ReviewId {
				get;
				private set;
			}
			public Guid? ModeratorId {
				get;
				private set;
			}
			public Guid AuthorId {
				get;
				private set;
			}
			public Guid? Recepient {
				get;
				private set;
			}
			public int NumericReviewId {
				get;
				private set;
			}
			public string Title {
				get;
				private set;
			}
			public CommentType Type {
				get;
				private set;
			}
			public string OldText {
				get;
				private set;
			}
			public CommentStatus Status {
				get;
				private set;
			}
		}

		/// <summary>
		/// Pairs a name with one flag; GetName supplies the project name for subjects and links,
		/// and SetENabledFlag sets the value returned by IsRecepientNotificationsEnabled.
		/// </summary>
		private sealed class NotificationPreferencesCacheRecord {
			private string name;
			private bool isRecepientNotificationsEnabled;

			public NotificationPreferencesCacheRecord() {
			}

			public string GetName() {
				return name;
			}
			public void SetName(string value) {
				name = value;
			}

			public bool IsRecepientNotificationsEnabled() {
				return isRecepientNotificationsEnabled;
			}
			public void SetENabledFlag(bool value) {
				isRecepientNotificationsEnabled = value;
			}
		}
	}
}
