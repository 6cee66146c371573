/*
 * Opens a file item with both sides. The base key comes from the left revision and the file key
 * from the right revision.
 */
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;

internal class OpenFileWithBaseKeyAction : FileItemOpenAction
{
    protected sealed override string GetNotFoundMessage()
    {
        return Devart.ReviewAssistant.Resources.Strings.FileCanBeRemovedEarly;
    }

    protected override bool CanOpen(RevisionRangeOperationInfo operationInfo)
    {
        string original = GetLeftRevisionId(operationInfo, false);
        // A null left id refuses to open. An empty id opens without a base key, and the file key
        // is still set from the right revision.
        if (original == null)
        {
            return false;
        }
        if (!string.IsNullOrEmpty(original))
        {
            operationInfo.BaseFileKey = GetOldFileKey(operationInfo, original);
        }
        string rev = GetRightRevisionId(operationInfo);
        if(!string.IsNullOrEmpty(rev))
            operationInfo.FileKey = GetFileKey((RevisionActionBase.OperationInfo)operationInfo, rev);
        return true;
    }
}
