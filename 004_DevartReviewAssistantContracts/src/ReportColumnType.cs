namespace Devart.ReviewAssistant.Contracts
{
  public enum ReportColumnType
  {
    String,
    Int,
    Double,
    DateTime,
    RevisionStatus,
    RevisionId,
    ReviewLink,
    // A user column (the value is a ReportUserValue); shown as text.
    User = 7,
    // A column of durations; the client sorts it itself.
    Duration = 8,
  }
}
