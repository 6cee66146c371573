/*
 * Works out which file revisions to open for a comment whose file may have been removed or renamed
 * since. It first tries the review's own editions. For shelvesets it compares the end edition's
 * base with its last revision. Otherwise it finds the edition the comment's revision belongs to,
 * or the edition listing the comment's file, and searches later editions for the file under its
 * current or old path. When review data gives no answer, it asks the version-control connection
 * about the file's revisions, and the derived action reuses this result and forces a comparison.
 */
using System;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant;

internal class OpenRemovedFileAction: RevisionCommentAction
{
    public OpenRemovedFileAction()
    {
    }

    protected override bool IsMarkReadEnabled()
    {
        return true;
    }

    protected override string GetNotFoundMessage()
    {
        return Strings.FileCanBeRemovedNowOrEarly;
    }

    /// <summary>
    /// Fills BaseFileKey and FileKey on the operation. Returns false when a version-control query
    /// fails and throws when review data does not settle the case and no connection exists.
    /// </summary>
    protected override bool OnPrepareFileItemInfo(OperationInfo item)
    {
        var model = new FileMatchContext();
        model.Operation = item;
        if (model.Operation.Review != null && model.Operation.ReviewRepository != null)
        {
            var repository = model.Operation.ReviewRepository;

            if (model.Operation.ContainShelvesets)
            {
                var edition = repository.EndEdition;
                model.Operation.BaseFileKey = GetFileKey(model.Operation, edition.BaseRevision);
                model.Operation.FileKey = GetFileKey(model.Operation, edition.Revisions.LastRevision);
                return true;
            }

            string commentRevision = model.Operation.Comment.Revision;
            ReviewEdition relatedEdition;
            bool hasEdition = IsOurComment(repository, commentRevision, out relatedEdition);

            // If the comment's revision belongs to no edition, the stored position of the comment
            // gives its file path, and the first revision of the first edition listing that path
            // stands in for the comment's revision.
            if (!hasEdition)
            {
                string filePath = Storage.Instance.Positions.GetFilePathByComment(model.Operation.Comment.Id);

                var edition = FindEditionWithFile(repository, filePath);
                if (edition != null)
                {
                    string revision = edition.Revisions.FirstRevision;
                    if (!string.IsNullOrEmpty(revision))
                    {
                        hasEdition = true;
                        commentRevision = revision;
                        relatedEdition = edition;
                    }
                }
            }

            if (hasEdition)
            {
                // Walks editions newest first and stops at the related edition, so the newest
                // later edition touching the file wins. With editions 1 to 4 and related edition
                // 2, only 4 and then 3 are checked, and a null related edition means all are
                // checked. A match on OldRelativePath marks a rename there, so the path moves to
                // the new name and the base key uses the old path.
                foreach (var edition in repository.Editions.Reverse())
                {
                    if (relatedEdition != null && edition.EditionNo <= relatedEdition.EditionNo)
                        break;

                    foreach (var file in edition.FileItems)
                    {
                        if (PathHelper.FilesAreEqual(file.RelativePath, model.Operation.RelativePath))
                        {
                            model.Operation.BaseFileKey = GetFileKey(model.Operation, commentRevision);
                            model.Operation.FileKey = GetFileKey(model.Operation, edition.Revisions.LastRevision);
                            model.Operation.NavigateToBaseFile = true;
                            return true;
                        }
                        if (PathHelper.FilesAreEqual(file.OldRelativePath, model.Operation.RelativePath))
                        {
                            model.Operation.RelativePath = file.RelativePath;
                            model.Operation.BaseFileKey = GetOldFileKey(model.Operation, commentRevision);
                            model.Operation.FileKey = GetFileKey(model.Operation, edition.Revisions.LastRevision);
                            model.Operation.NavigateToBaseFile = true;
                            return true;
                        }
                    }
                }

                // No later edition touched the file, so the base comes from the related edition's
                // base revision, taken under the old path if that edition renamed the file.
                string baseRevision = null;
                if (relatedEdition != null)
                    baseRevision = relatedEdition.BaseRevision;
                
                if (!string.IsNullOrEmpty(baseRevision))
                {
                    var file = relatedEdition.FileItems.FirstOrDefault(model.MatchesOldPath);
                    if (file != null)
                    {
                        model.Operation.OldRelativePath = file.OldRelativePath;
                        model.Operation.BaseFileKey = GetOldFileKey(model.Operation, baseRevision);
                    }
                    else
                    {
                        model.Operation.BaseFileKey = GetFileKey(model.Operation, baseRevision);
                    }
                }
                // The last argument is true only when commentRevision came from the file-path
                // fallback rather than from the comment itself.
                model.Operation.FileKey = GetFileKey(model.Operation, commentRevision, model.Operation.Comment.Revision != commentRevision);
                return true;
            }

        }

        // Reached when the review or its repository is missing, or the comment's revision could
        // not be tied to an edition. Queries the file's revisions with a filter built from the
        // comment's revision and a count of 1.
        VCConnection connection = model.Operation.VCConnection;
        if (connection == null)
            throw new InvalidOperationException(Strings.RepositoryIsUnavailable);

        string itemRevision = model.Operation.Comment.Revision;
        var filter = new VCRevisionsFilter(itemRevision, 1, null, null, model.Operation.RelativePath);
        VCOperationResult<VCRevision[]> revisions = connection.GetRevisions(filter);

        // If the file is not found, only the comment's revision is opened as the base. If a
        // revision is returned, it becomes the right side. If none is returned, the comment's
        // revision becomes the right side and its parent, when non-empty, becomes the base.
        if (revisions.ResultType == VCOperationResultType.FileNotFoundError)
        {
            model.Operation.BaseFileKey = GetFileKey(model.Operation, itemRevision);
            model.Operation.NavigateToBaseFile = true;
            model.Operation.FileKey = null;
        }
        else if (revisions.ResultType != VCOperationResultType.Success)
        {
            return false;
        }
        else if (revisions.Value.Length >= 1)
        {
            model.Operation.BaseFileKey = GetFileKey(model.Operation, itemRevision);
            model.Operation.NavigateToBaseFile = true;
            model.Operation.FileKey = GetFileKey(model.Operation, revisions.Value[0].Id);
        }
        else
        {
            model.Operation.FileKey = GetFileKey(model.Operation, itemRevision);
            VCOperationResult<string> parentRevision = connection.GetParentRevisionId(itemRevision);
            if (parentRevision.ResultType != VCOperationResultType.Success)
                return false;

            if (!string.IsNullOrEmpty(parentRevision.Value))
                model.Operation.BaseFileKey = GetFileKey(model.Operation, parentRevision.Value);
        }

        return true;
    }

    /// <summary>
    /// For repository types that support pulling, the query is allowed only if fetching changes for
    /// the review's last revision succeeds; every other type allows it.
    /// </summary>
    protected override bool IsRevisionQueryAllowed(OperationInfo item)
    {
        if (VCConnectionHelper.SupportsPulling(item.Repository.Info.Type))
        {
            var validateResult = item.VCConnection.GetChanges(new [] {item.ReviewRepository.EndEdition.Revisions.LastRevision});
            if (validateResult.ResultType == VCOperationResultType.Success)
                return true;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Scans editions in order. A match on an edition's BaseRevision returns the previous edition
    /// as related (null for the first), while a match among its revision ids returns that edition.
    /// Example: A (base r1, ids r2, r3) and B (base r3): r1 gives null, and r2 and r3 both give A,
    /// since A's ids are checked before B's base. With no match the out value is reset to null.
    /// </summary>
    private bool IsOurComment(ReviewRepository repository, string commentRevision, out ReviewEdition relatedEdition)
    {
        string cr = commentRevision;
        relatedEdition = null;
        foreach (var edition in repository.Editions)
        {
            if (edition.BaseRevision == cr)
                return true;
            relatedEdition = edition;
            if (edition.Revisions.RevisionIds.Any(by => by == cr))
            {
                return true;
            }
        }
        relatedEdition = null;
        return false;
    }

    /// <summary>
    /// Resolves each file's relative path against the working directory and compares canonical
    /// forms. Returns the first edition in order that lists the file, or null.
    /// </summary>
    private ReviewEdition FindEditionWithFile(ReviewRepository repository, string filePath)
    {
        filePath = PathHelper.GetCanonicalFilePath(filePath, true);
        string workingDirectory = repository.Repository.WorkingDirectory;

        foreach (var edition in repository.Editions)
        {
            foreach (var file in edition.FileItems)
            {
                string fileName = PathHelper.GetCanonicalFilePath(PathHelper.GetAbsolutePath(workingDirectory, file.RelativePath), true);
                if (fileName == filePath)
                {
                    return edition;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Carries the operation so MatchesOldPath can be passed to FirstOrDefault. It matches an item
    /// at the operation's current path that records an old path, that is, a rename.
    /// </summary>
    private sealed class FileMatchContext
    {
        public OperationInfo Operation;

        internal bool MatchesOldPath(FileItem file)
        {
            return !string.IsNullOrEmpty(file.OldRelativePath) && file.RelativePath == Operation.RelativePath;
        }
    }
}

/// <summary>
/// Resolves the file exactly like the base action, then sets comparison usage to Always only when
/// that resolution succeeded.
/// </summary>
internal sealed class OpenAlwaysCompareAction : OpenRemovedFileAction
{
    public OpenAlwaysCompareAction()
    {
    }

    protected override bool IsMarkReadEnabled()
    {
        return true;
    }

    protected override bool OnPrepareFileItemInfo(OperationInfo item)
    {
        if (!base.OnPrepareFileItemInfo(item))
            return false;
        item.ComparisonUsage = ComparisonUsage.Always;
        return true;
    }
}
