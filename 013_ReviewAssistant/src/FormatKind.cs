/*
 * The kinds of template TemplateRenderer fills, written from its callers: the mail templates its name switch
 * lists, the JSON the help message (VersionMessage) writes, and the mail's parts (EmailCreationHelper).
 */
public enum FormatKind
{
  NewReviewCreated,
  IsMyTurn,
  ReviewerRejectedFix,
  ReviewerApprovedFix,
  ReviewerDeadlineChanged,
  ReviewFixed,
  ReviewRejectedByModerator,
  ReviewResolved,
  ReviewCompleted,
  Json,

  // The mail's parts as MailCreator names them (EmailType).
  ReviewNotification,
  CommentNotification,
  Dummy,
  DotSeparatorStyle,
  Body,
  Property,
  KeyValue
}
