/*
 * The types the notification code of the service calls (NotificationLog, MailCreator, MailQueueService and
 * their callers in ReviewSender and CommentSender), written from those callers. The callers name some of them
 * twice: NotifycationService (MailCreator) and NotificationArgs (ReviewSender) are ReviewOperationResult;
 * CommentNotificationInfo and CommentReplyNotificationInfo (MailCreator) are the comment and reply log entries.
 *
 * EmailCreationHelper fills the mail's HTML templates (Resources/MessageTemplates/<EmailType>.htm, embedded) through
 * TemplateRenderer. The notification log adds recipients only when ServerSettings.MailServer is set.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  /// <summary>
  /// What a review save changed, as the notification code asks it.
  /// </summary>
  public sealed class ReviewOperationResult
  {
    private NotificationEventType objectType;
    private bool hasOperation;

    public NotificationEventType ObjectType
    {
      get { return objectType; }
    }

    public void AddNewOperation(NotificationEventType eventType)
    {
      objectType = eventType;
      hasOperation = true;
    }

    public bool IsReopen { get; set; }
    public bool IsAssigneesChanged { get; set; }
    public bool IsModeratorChanged { get; set; }
    public bool IsWaitingForDiscussion { get; set; }
    public bool IsReviewerStatusChanged { get; set; }
    public bool IsReviewersChanged { get; set; }
    public bool IsCloseAndChange { get; set; }
    public bool IsModeratorCanChange { get; set; }
    public bool IsLGTMAvailable { get; set; }

    // The names MailCreator reads.
    public bool IsAfterInitialCommentAdded { get { return false; } }
    public bool IsAfterReviewOpened { get { return IsReopen; } }
    public bool IsAfterReviewClosed { get { return IsCloseAndChange; } }
    public bool IsAfterReviewerAdded { get { return false; } }
    public bool IsAfterReviewersChanged { get { return IsReviewerStatusChanged; } }
    public bool IsAfterReviewSaved { get { return false; } }
    public bool IsReviewerListChanged { get { return IsReviewersChanged; } }

    public bool IsChangesExceptStatus()
    {
      return IsAssigneesChanged || IsModeratorChanged || IsReviewersChanged || IsReviewerStatusChanged;
    }

    // The names ReviewSender reads.
    public bool NeedToNotify()
    {
      return hasOperation;
    }

    public bool IsNewReview()
    {
      return objectType == NotificationEventType.ReviewAdded;
    }

    /// <summary>
    /// The event the review's users are notified of.
    /// </summary>
    public NotificationEventType GetUsers()
    {
      return objectType;
    }
  }

  public abstract class NotificationLogEntry
  {
  }

  public sealed class CommentNotificationLogEntry : NotificationLogEntry
  {
    private readonly Models.Comment newComment;
    private readonly Comment oldComment;
    private readonly Review review;

    public CommentNotificationLogEntry(Models.Comment newComment, Comment oldComment, Review review)
    {
      this.newComment = newComment;
      this.oldComment = oldComment;
      this.review = review;
    }

    public Models.Comment GetNewComment() { return newComment; }
    public Comment GetOldComment() { return oldComment; }
    public Review GetReview() { return review; }

    // The names MailCreator reads.
    public Models.Comment Comment { get { return newComment; } }
    public Comment OldComment { get { return oldComment; } }
    public Review Review { get { return review; } }
  }

  public sealed class ReplyNotificationLogEntry : NotificationLogEntry
  {
    private readonly Comment comment;
    private readonly Models.Reply newReply;
    private readonly Reply oldReply;
    private readonly Review review;

    public ReplyNotificationLogEntry(Comment comment, Models.Reply newReply, Reply oldReply, Review review)
    {
      this.comment = comment;
      this.newReply = newReply;
      this.oldReply = oldReply;
      this.review = review;
    }

    public Comment GetComment() { return comment; }
    public Models.Reply GetNewReply() { return newReply; }
    public Reply GetOldReply() { return oldReply; }
    public Review GetReview() { return review; }

    // The names MailCreator reads.
    public Comment Comment { get { return comment; } }
    public Models.Reply Reply { get { return newReply; } }
    public Reply OldReply { get { return oldReply; } }
    public Review Review { get { return review; } }
  }

  internal static class NotificationEventTypeExtensions
  {
    public static bool IsCommentEvent(this NotificationEventType eventType)
    {
      return eventType == NotificationEventType.CommentAdded || eventType == NotificationEventType.CommentUpdated
        || eventType == NotificationEventType.CommentRemoved;
    }

    public static bool IsReplyEvent(this NotificationEventType eventType)
    {
      return eventType == NotificationEventType.ReplyAdded || eventType == NotificationEventType.ReplyUpdated
        || eventType == NotificationEventType.ReplyRemoved;
    }
  }

  internal enum EmailType
  {
    Dummy,
    ReviewNotification,
    CommentNotification,
    DotSeparatorStyle,
    Body,
    Property,
    KeyValue
  }

  internal enum ReviewerStatusClass
  {
    None,
    String,
    Span
  }

  /// <summary>
  /// The values a mail template is filled with.
  /// </summary>
  internal class TemplateProperties : Dictionary<string, string>
  {
    protected string Get(string key)
    {
      string value;
      return TryGetValue(key, out value) ? value : null;
    }
  }

  internal sealed class MailProperties : TemplateProperties
  {
    public string Intro { get { return Get("Intro"); } set { this["Intro"] = value; } }
    public string Title { get { return Get("Title"); } set { this["Title"] = value; } }
    public string Body { get { return Get("Body"); } set { this["Body"] = value; } }
    public string AdditionalBody { get { return Get("AdditionalBody"); } set { this["AdditionalBody"] = value; } }
    public string ProjectName { get { return Get("ProjectName"); } set { this["ProjectName"] = value; } }
    public string SubjectIdentifier { get { return Get("SubjectIdentifier"); } set { this["SubjectIdentifier"] = value; } }
    public string MailUrl { get { return Get("MailUrl"); } set { this["MailUrl"] = value; } }
    public string Style { get { return Get("Style"); } set { this["Style"] = value; } }
    public string SeparatorStyle { get { return Get("SeparatorStyle"); } set { this["SeparatorStyle"] = value; } }
    public string Version { get { return Get("Version"); } set { this["Version"] = value; } }
    public string SenderName { get { return Get("SenderName"); } set { this["SenderName"] = value; } }
    public string SenderEmail { get { return Get("SenderEmail"); } set { this["SenderEmail"] = value; } }
    public string BatchHeader { get { return Get("BatchHeader"); } set { this["BatchHeader"] = value; } }
    public string ServerUrl { get { return Get("ServerUrl"); } set { this["ServerUrl"] = value; } }
  }

  internal sealed class RowProperties : TemplateProperties
  {
    public void SetCaption(string value) { this["Caption"] = value; }
    public void SetDisplayName(string value) { this["DisplayName"] = value; }
    public void SetEmail(string value) { this["Email"] = value; }
    public void SetReviewerStatusText(string value) { this["ReviewerStatusText"] = value; }
    public void SetCaptionClassName(string value) { this["CaptionClassName"] = value; }
  }

  internal sealed class KeyValueProperties : TemplateProperties
  {
    public void SetCaption(string value) { this["Caption"] = value; }
    public void SetValue(string value) { this["Value"] = value; }
  }

  internal static class EmailCreationHelper
  {
    /// <summary>
    /// Fills the mail template of the type (the embedded resource Resources/MessageTemplates/<type>.htm) with the values.
    /// </summary>
    public static string GetStyleContent(EmailType emailType, TemplateProperties values)
    {
      // FormatKind names the mail's templates as EmailType does.
      return TemplateRenderer.RenderTemplate((FormatKind)Enum.Parse(typeof(FormatKind), emailType.ToString()), values);
    }
  }

  /// <summary>
  /// The plain strings of the mail (named by key).
  /// </summary>
  internal static class Strings
  {
    public const string CommentCaption = "Comment:";
    public const string NewValueClassName = "new-value";
    public const string OldValueClassName = "old-value";
    public const string ServerUrl = "Review Assistant Server";
  }
}
