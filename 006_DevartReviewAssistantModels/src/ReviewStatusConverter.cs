/*
 * Maps between review and reviewer statuses in both directions. Any reviewer status other than
 * Accepted or ReworkNeeded becomes Pending.
 */
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  public static class ReviewStatusConverter
  {
    public static ReviewStatus FromReviewerStatus(ReviewerStatus reviewerStatus)
    {
      switch (reviewerStatus)
      {
        case ReviewerStatus.Accepted:
          return ReviewStatus.Accepted;
        case ReviewerStatus.ReworkNeeded:
          return ReviewStatus.ReworkNeeded;
        default:
          return ReviewStatus.Pending;
      }
    }

    public static ReviewerStatus? ToReviewerStatus(ReviewStatus reviewStatus)
    {
      switch (reviewStatus)
      {
        case  ReviewStatus.ReworkNeeded:
          return ReviewerStatus.ReworkNeeded;
        case ReviewStatus.Accepted:
          return ReviewerStatus.Accepted;
        case ReviewStatus.Pending:
          return ReviewerStatus.Pending;
        default:
          // Review statuses with no branch here, such as Closed and ResponseRequired, give null,
          // so callers must handle that.
          return null;
      }
    }
  }
}
