/*
 * The kinds of template TemplateRenderer fills, written from its callers: the mail templates its name switch
 * lists, and the JSON the help message (VersionMessage) writes.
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
  Json
}
