using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  public static class ReviewStatusConverter
  {
    public static ReviewStatus FromReviewerStatus(ReviewerStatus reviewerStatus)
    {
      switch (reviewerStatus)
      {
        case ReviewerStatus.Reviewed:
          return ReviewStatus.PendingFinalization;
        case ReviewerStatus.Completed:
          return ReviewStatus.InProgress;
        default:
          return ReviewStatus.Started;
      }
    }

    public static ReviewerStatus? ToReviewerStatus(ReviewStatus reviewStatus)
    {
      switch (reviewStatus)
      {
        case  ReviewStatus.InProgress:
          return ReviewerStatus.Completed;
        case ReviewStatus.PendingFinalization:
          return ReviewerStatus.Reviewed;
        case ReviewStatus.Started:
          return ReviewerStatus.NotReviewed;
        default:
          return null;
      }
    }
  }
}
