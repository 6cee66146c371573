/*
 * Opens the file of a removed-file comment single-sided. It prepares through the base class, then
 * clears the base key and sets comparison to Never. Mark-read is enabled.
 */
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;

internal sealed class RemovedFileAction : OpenRemovedFileAction
{
    protected override bool IsMarkReadEnabled()
    {
        return true;
    }

    protected override string GetNotFoundMessage()
    {
        return Devart.ReviewAssistant.Resources.Strings.FileCanBeRemovedNowOrEarly;
    }

    protected override bool OnPrepareFileItemInfo(RevisionActionBase.OperationInfo operationInfo)
    {
        // A refusal from the base class is returned unchanged, and the keys are left untouched.
        if (!base.OnPrepareFileItemInfo(operationInfo))
        {
            return false;
        }
        operationInfo.BaseFileKey = null;
        operationInfo.ComparisonUsage = RevisionActionBase.ComparisonUsage.Never;
        return true;
    }
}
