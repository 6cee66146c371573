/*
 * Two open actions that set file keys for an item in a revision range, and both always return
 * true. OpenFileAction builds the file key from an empty revision and always compares, using the
 * right revision as the base when one exists. OpenCurrentFileAction only builds the file key from
 * an empty revision.
 */
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Resources;

internal sealed class OpenFileAction: FileItemOpenAction
{
    public OpenFileAction()
    {
    }

    protected override string GetNotFoundMessage()
    {
        return Strings.FileCanNotBeOpened;
    }

    protected override bool CanOpen(RevisionRangeOperationInfo item)
    {
        string rightRevision = GetRightRevisionId(item);
        if (!string.IsNullOrEmpty(rightRevision))
            item.BaseFileKey = GetFileKey(item, rightRevision);
        item.FileKey = GetFileKey(item, string.Empty);
        item.ComparisonUsage = ComparisonUsage.Always;
        return true;
    }
}

internal sealed class OpenCurrentFileAction: FileItemOpenAction
{
    public OpenCurrentFileAction()
    {
    }

    protected override string GetNotFoundMessage()
    {
        return Strings.FileCanNotBeOpened;
    }

    protected override bool CanOpen(RevisionRangeOperationInfo item)
    {
        item.FileKey = GetFileKey(item, string.Empty);
        return true;
    }
}
