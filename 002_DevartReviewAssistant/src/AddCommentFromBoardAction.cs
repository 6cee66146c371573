/*
 * Adds a comment to the review selected by the board's comment-parent filter. The action is
 * enabled only when the base allows it, the comments view has a review, the user's role in that
 * project is not Viewer, and a parent filter is set. Running it applies pending edits, checks the
 * user, added items and project permissions, then creates the comment, registers it with the
 * comments change context and navigates to it.
 */
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

internal sealed class AddCommentFromBoardAction : AddCommentActionBase
{
    private readonly BoardViewModel boardViewModel;

    public AddCommentFromBoardAction(BoardViewModel boardViewModel)
    {
        this.boardViewModel = boardViewModel;
    }

    protected override bool GetEnabledInternal()
    {
        ReviewViewModel reviewModel = this.boardViewModel.CommentsViewModel.ReviewViewModel;
        if (base.GetEnabledInternal() && reviewModel != null &&
            Storage.Instance.Projects.GetProjectUserRole(reviewModel.Editable.ProjectId) != ProjectRole.Viewer)
        {
            return ViewOptions.Instance.FilterOptions.CommentParentId != null;
        }

        return false;
    }

    protected override bool PerformActionInternal(params object[] args)
    {
        Review review;
        CommentParent parent = boardViewModel.ReviewsViewModel.Review;
        // Unsaved edits on the board's current review must apply first. If applying fails, nothing
        // is created.
        if (parent != null && parent.IsDirty && !parent.Apply(false))
        {
            return false;
        }
        // The first argument, if it is a CommentsViewModel, is passed to the check. Any other
        // argument, or none, passes null.
        if (!CheckUserAndAddedItems(args.Length > 0 ? args[0] as CommentsViewModel : null))
        {
            return false;
        }
        review = null;
        if (ViewOptions.Instance.FilterOptions.CommentParentId != null)
        {
            review = ViewOptions.Instance.FilterOptions.CommentParentId.Review;
        }
        // A missing review and a failed permission check both stop the action quietly.
        if (!(review != null && CheckPermissions(review.ProjectId)))
        {
            return false;
        }
        Comment addComment = CreateComment(review, null);
        // A null result means creation was declined, so nothing is registered or shown.
        if (addComment == null)
        {
            return false;
        }
        ChangeContexts.Comments.AddItem(addComment);
        EventAggregator.Instance.ToComment(addComment);
        return true;
    }
}
