/*
 * For comments on files that cannot be opened, clears the base key and uses the file key for an
 * empty revision id. Mark-read stays disabled, and a cannot-be-opened message is used.
 */
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;

internal sealed class UnopenableFileAction : RevisionCommentAction
{
    protected override bool IsMarkReadEnabled()
    {
        return false;
    }

    protected override string GetNotFoundMessage()
    {
        return Devart.ReviewAssistant.Resources.Strings.FileCanNotBeOpened;
    }

    protected override bool OnPrepareFileItemInfo(RevisionActionBase.OperationInfo operationInfo)
    {
        operationInfo.BaseFileKey = null;
        operationInfo.FileKey = GetFileKey(operationInfo, string.Empty);
        return true;
    }
}
