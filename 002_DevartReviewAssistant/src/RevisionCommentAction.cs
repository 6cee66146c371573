/*
 * Base for actions run on a comment that is tied to a file position. GetOperationInfo takes a
 * CommentViewModel as its first parameter and finds the comment's review on the board and the
 * matching review repository. It then builds an OperationInfo from the stored comment position,
 * which subclasses refine, or reject, in OnPrepareFileItemInfo. After execution, OnExecuted can
 * mark the file as read up to the edition before the commented revision. GetChangedRevisions asks
 * version control for the file's changes.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Forms;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
  abstract class RevisionCommentAction : RevisionActionBase
  {
    protected RevisionCommentAction()
    {
    }

    protected abstract bool IsMarkReadEnabled();

    protected override sealed OperationInfo GetOperationInfo(object[] parameters)
    {
      if (parameters == null)
      {
        throw new ArgumentNullException("parameters");
      }
      // parameters[0] must be a CommentViewModel.
      CommentViewModel infoItem = ((CommentViewModel)parameters[0]);
      Comment comment = infoItem.Editable;

      BoardViewModel boardView = GlobalServiceProvider.GetService<BoardViewModel>();
      if (boardView == null)
        return null;

      ReviewViewModel review = null;
      Review commentReview = comment.Review;
      if (commentReview != null)
      {
        CommentParent parent = boardView.ReviewsViewModel.Find(commentReview);
        if (parent != null)
          review = parent.ViewModel;
        // An error is shown when the review is not on the board, but processing continues without
        // a review repository.
        if (review == null)
          ErrorHelper.ShowError(HierarchyItemViewModel.ReviewNotSpecifiedString);
      }

      CommentPosition commentPosition;
      Storage.Instance.Positions.GetFilePathByComment(comment.Id, out commentPosition);

      // A comment with no stored position yields no operation.
      if (commentPosition != null)
      {
        ReviewRepository repoInfo = null;
        if (review != null)
        {
          foreach (ReviewRepositoryViewModel repoVM in review.ReviewRepositories)
          {
            // Repositories are matched by id; with no match, repoInfo stays null.
            if (repoVM.Editable.RepositoryId == infoItem.Editable.RepositoryId)
            {
              repoInfo = repoVM.Editable;
              break;
            }
          }
        }

        OperationInfo info = new OperationInfo(comment.Repository, commentReview, repoInfo, comment, commentPosition.RelativePath, null);
        if (OnPrepareFileItemInfo(info))
          return info;
      }

      return null;
    }

    protected abstract bool OnPrepareFileItemInfo(OperationInfo itemInfo);

    protected override sealed void OnExecuted(OperationInfo operationInfo)
    {
      if (IsMarkReadEnabled())
      {
        if (operationInfo.Review != null && operationInfo.ReviewRepository != null && operationInfo.FileKey != null)
        {
          FileItemKey fileKey = new FileItemKey(operationInfo.RelativePath, operationInfo.ReviewRepository.Id);
          // If an edition other than the first has the commented revision as its base, the edition
          // before it is used; otherwise the first edition whose revisions contain that revision
          // is used. For example, with editions 1, 2 and 3 where edition 3 is based on the
          // revision, edition 2 is picked.
          ReviewEdition previousEdition = operationInfo.ReviewRepository.Editions.FindIndex(edition => edition.BaseRevision == operationInfo.FileKey.Revision) is var index && index > 0 
            ? operationInfo.ReviewRepository.Editions[index - 1] : operationInfo.ReviewRepository.Editions.FirstOrDefault(edition => edition.Revisions.RevisionIds.Any((string id) => id == operationInfo.FileKey.Revision));

          if (previousEdition != null)
          {
            // The read stamp uses that edition's number and its last revision.
            FileItemStamp fileItemStamp = new FileItemStamp(previousEdition.EditionNo, previousEdition.Revisions.LastRevision);
            UnreadTracker.Instance.FileItems.SetIsRead(operationInfo.Review, fileKey, fileItemStamp, true);
          }
        }
      }
    }

    /// <summary>
    /// Subclasses can override this to skip the query, which makes GetChangedRevisions return null.
    /// </summary>
    protected virtual bool IsRevisionQueryAllowed(OperationInfo operationInfo)
    {
      return true;
    }

    protected VCRevision[] GetChangedRevisions(OperationInfo operationInfo)
    {
      if (!IsRevisionQueryAllowed(operationInfo))
        return null;

      // Without a review repository, or when the info contains changesets, up to 100 changes for
      // the file starting at the comment's revision are requested. Otherwise an empty array is
      // returned, and null means the query was disallowed or failed.
      if (operationInfo.ReviewRepository == null || operationInfo.ContainChangesets)
      {
        VCRevisionsFilter filter = new VCRevisionsFilter(operationInfo.Comment.Revision, 100, string.Empty, string.Empty, operationInfo.RelativePath);
        VCOperationResult<VCRevision[]> revsResult = operationInfo.VCConnection.GetChanges(filter);

        if (revsResult.ResultType != VCOperationResultType.Success)
          return null;

        return revsResult.Value;
      }
      else
        return new VCRevision[0];
    }
  }
}
