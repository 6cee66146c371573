/*
 * Opens a file item at its right-side revision. The file key is set only when that revision id is
 * non-empty, and the open is never refused.
 */
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;

internal sealed class OpenFileItemAction : FileItemOpenAction
{
    protected override string GetNotFoundMessage()
    {
        return Devart.ReviewAssistant.Resources.Strings.FileCanBeRemovedEarly;
    }

    protected override bool CanOpen(RevisionRangeOperationInfo operationInfo)
    {
        string rev = GetRightRevisionId(operationInfo);
        if(!string.IsNullOrEmpty(rev))
            operationInfo.FileKey = GetFileKey((RevisionActionBase.OperationInfo)operationInfo, rev);
        return true;
    }
}
