/*
 * Opens the file of an added-file comment at the comment's own revision, with no base file key.
 * Mark-read stays disabled, and the not-found message says the file may have been removed.
 */
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;

internal sealed class AddedFileAction : RevisionCommentAction
{
    protected override bool IsMarkReadEnabled()
    {
        return false;
    }

    protected override string GetNotFoundMessage()
    {
        return Devart.ReviewAssistant.Resources.Strings.FileCanBeRemovedNowOrEarly;
    }

    protected override bool OnPrepareFileItemInfo(RevisionActionBase.OperationInfo operationInfo)
    {
        operationInfo.BaseFileKey = null;
        operationInfo.FileKey = GetFileKey(operationInfo, operationInfo.Comment.Revision);
        return true;
    }
}
