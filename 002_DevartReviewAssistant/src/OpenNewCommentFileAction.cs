/*
 * Prepares a file to be opened for adding a new comment. For SVN repositories it takes the file
 * key for an empty revision id and skips the base-class logic. For other repositories it uses the
 * base preparation, then turns comparison off when the chosen diff tool is not usable.
 */
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Store;

internal sealed class OpenNewCommentFileAction : OpenFileWithBaseKeyAction
{
    protected override bool CanOpen(RevisionRangeOperationInfo operationInfo)
    {
        if (operationInfo == null)
        {
            return false;
        }
        operationInfo.CreateNewComment = true;
        if (operationInfo.Repository.Info.Type == RepositoryType.SVN)
        {
            operationInfo.FileKey = GetFileKey((RevisionActionBase.OperationInfo)operationInfo, string.Empty);
            return true;
        }
        if (!base.CanOpen(operationInfo))
        {
            return false;
        }
        DiffToolOptions.ComparerType comparerType = ReviewAssistantOptions.Instance.DiffToolOptions.ComparisonType;
        // && binds tighter than ||, so there are three cases: Code Compare without its IPC
        // component, the internal comparer when the reported VS version is 10, or any third-party
        // tool.
        if (comparerType == DiffToolOptions.ComparerType.CodeCompare && !
            GlobalServiceProvider.GetService<IDiffExecutor>().IsCodeCompareVsIpcInstalled() ||
            comparerType == DiffToolOptions.ComparerType.Internal &&
                GlobalServiceProvider.GetService<IResourceManager>().GetVsVersion() == 10 ||
            comparerType == DiffToolOptions.ComparerType.ThirdParty)
        {
            operationInfo.ComparisonUsage = RevisionActionBase.ComparisonUsage.Never;
        }
        return true;
    }
}
