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
  }
}
