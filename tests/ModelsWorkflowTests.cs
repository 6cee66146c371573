using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  public class ModelsWorkflowTests
  {
    [Fact]
    public void ReviewWorkflowAllowsItsTransitionsAndRefusesOthers()
    {
      var moderator = new[] { ReviewRole.Moderator };
      var reviewer = new[] { ReviewRole.Reviewer };

      Assert.Equal(ReviewTransitionType.Close, ReviewWorkflow.GetTransition(moderator, ReviewStatus.Pending, ReviewStatus.Closed).TransitionType);
      Assert.True(ReviewWorkflow.CanDoTransition(ReviewTransitionType.Reopen, new[] { ReviewRole.Assignee }, ReviewStatus.Closed, null));
      Assert.True(ReviewWorkflow.CanDoTransition(ReviewTransitionType.Complete, reviewer, ReviewStatus.Pending, ReviewerStatus.Pending));

      // A reviewer may not close a review, and a closed review can't be completed.
      Assert.False(ReviewWorkflow.CanDoTransition(reviewer, ReviewStatus.Pending, ReviewStatus.Closed));
      Assert.False(ReviewWorkflow.CanDoTransition(ReviewTransitionType.Complete, reviewer, ReviewStatus.Closed, ReviewerStatus.Pending));
    }

    [Fact]
    public void CommentAndReviewFiltersMatchByStatusAndRole()
    {
      Assert.True(CommentFilters.IsCommentMatched(DataFilterType.MyToRework, CommentStatus.Open, new[] { CommentRole.Reviewer }));
      Assert.False(CommentFilters.IsCommentMatched(DataFilterType.MyToRework, CommentStatus.Open, new[] { CommentRole.Creator }));
      Assert.True(CommentFilters.IsCommentMatched(DataFilterType.MyToSummarize, CommentStatus.Fixed, new[] { CommentRole.Creator }));
      Assert.Equal(new[] { CommentStatus.Open, CommentStatus.Fixed }, CommentFilters.GetStatuses(DataFilterType.MyReviews).ToArray());

      var reviewer = new[] { ReviewRole.Reviewer };
      Assert.True(ReviewFilters.IsReviewMatched(DataFilterType.MyToReview, ReviewStatus.Pending, reviewer, ReviewerStatus.Pending));
      Assert.False(ReviewFilters.IsReviewMatched(DataFilterType.MyToReview, ReviewStatus.Pending, reviewer, ReviewerStatus.Accepted));
      Assert.Equal(DataFilterType.MyToRework, ReviewFilters.GetReviewFilterType(ReviewStatus.ReworkNeeded, new[] { ReviewRole.Assignee }, null, true));
      Assert.Equal(new[] { ReviewStatus.Closed }, ReviewFilters.GetStatuses(DataFilterType.AllClosed).ToArray());
    }

    [Fact]
    public void AShelvesetRevisionIsShownByItsName()
    {
      Assert.Equal("Hotfix", RevisionDisplayHelper.GetRevisionStr(VCShelveset.ToRevisionId("Hotfix", "dave")));
      Assert.Equal("Hotfix", RevisionDisplayHelper.GetRevisionStr("shelveset:Hotfix"));
    }
  }
}
