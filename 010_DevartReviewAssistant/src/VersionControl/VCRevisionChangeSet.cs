/*
 * Groups revisions with the file changes they contain and can divide those changes among several
 * repositories. SplitByRepositories gives each repository a copy of the revision list and an empty
 * change list. It then resolves changes whose paths point above the main repository against the
 * other repositories' remote directories, and returns only the repositories that received at least
 * one change.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Devart.Common;
    using Devart.ReviewAssistant.Models;

    /// <summary>
    /// Describes a set of changes in a repository revision.
    /// </summary>
    public class VCRevisionChangeSet
    {
        private IList<VCRevision> revisions;

        private IList<VCRevisionChange> changes;

        /// <summary>
        /// Initializes a new instance of the <see cref="VCRevisionChangeSet"/> class.
        /// </summary>
        /// <param name="revisions">A set of revisions.</param>
        /// <param name="changes">A set of file changes.</param>
        public VCRevisionChangeSet(IList<VCRevision> revisions, IList<VCRevisionChange> changes)
        {
            this.Revisions = revisions;
            this.Changes = changes;
        }

        /// <summary>
        /// Gets the revisions that defines this change set.
        /// </summary>
        public IList<VCRevision> Revisions
        {
            get
            {
                return this.revisions;
            }

            private set
            {
                this.revisions = value;
            }
        }

        /// <summary>
        /// Gets a set of changes in this change set.
        /// </summary>
        public IList<VCRevisionChange> Changes
        {
            get
            {
                return this.changes;
            }

            private set
            {
                this.changes = value;
            }
        }

        /// <summary>
        /// Gets a set of changes in this change set.
        /// </summary>
        /// <param name="mainRepositoryId">The unique identifier of the main repository.</param>
        /// <param name="repositories">The repositories involved in the change set.</param>
        /// <returns>A dictionary where value is a collection of file changes associated with a particular repository.</returns>
        public Dictionary<Guid, VCRevisionChangeSet> SplitByRepositories(Guid mainRepositoryId, List<Repository> repositories)
        {
            // With fewer than two repositories nothing is split, and this same instance is
            // returned under mainRepositoryId.
            if (repositories.Count < 2)
            {
                return new Dictionary<Guid, VCRevisionChangeSet> { { mainRepositoryId, this } };
            }

            // Each entry copies the revision list but not the revisions, so every resulting change
            // set refers to the same VCRevision objects. Repository Ids must be distinct, because
            // ToDictionary throws on duplicates.
            var revSets = repositories.ToDictionary(
                e => e.Id,
                e => new VCRevisionChangeSet(new List<VCRevision>(this.Revisions), new List<VCRevisionChange>()));
            string mainRepositoryPath = string.Empty;

            var revisionsList = repositories.ConvertAll(
            e =>
            {
                // Normalizes RemoteDirectory to backslashes with one trailing backslash, so "a/b"
                // becomes "a\b\". RemoteDirectory must be non-empty, because its last character is
                // read.
                string repDir = e.Info.RemoteDirectory.Replace('/', '\\');
                if (repDir[repDir.Length - 1] != '\\')
                {
                    repDir += @"\";
                }

                // The main repository's directory becomes the base for turning relative paths into
                // absolute ones. It stays empty if mainRepositoryId is not among the repositories.
                if (e.Id == mainRepositoryId)
                {
                    mainRepositoryPath = repDir;
                }

                return new KeyValuePair<string, Guid>(repDir, e.Id);
            });

            // sort in decreasing order
            revisionsList.Sort((e, f) => -e.Key.Length.CompareTo(f.Key.Length));

            foreach (VCRevisionChange change in this.Changes)
            {
                var targetRevision = change;
                Guid targetRevisionId = mainRepositoryId;

                // Only paths that start with FileItemHelper.ParentDirectory can move; every other
                // change stays with the main repository.
                if (targetRevision.RelativeFilePath.StartsWith(FileItemHelper.ParentDirectory))
                {
                    var absoluteFileName = PathHelper.GetAbsolutePath(mainRepositoryPath, targetRevision.RelativeFilePath);

                    for (int i = 0; i < revisionsList.Count; i++)
                    {
                        var repDir = revisionsList[i].Key;
                        var repId = revisionsList[i].Value;

                        if (repId == mainRepositoryId)
                        {
                            continue;
                        }

                        // A change moves to the repository that gives the shortest relative path.
                        // targetRevision is replaced on each improvement, so a later repository
                        // must beat the best length found so far. For example, a 30-character path
                        // that is 12 characters long relative to one repository and 9 relative to
                        // another ends up in the second. The list is sorted by directory length,
                        // longest first, and the test is strict, so a tie keeps the repository
                        // with the longer directory.
                        var relativeFileName = PathHelper.GetRelativePath(repDir, absoluteFileName);
                        if (relativeFileName.Length < targetRevision.RelativeFilePath.Length)
                        {
                            // The rebuilt change keeps the change type and an earlier path, both
                            // made relative to the new repository like the path itself.
                            targetRevision = new VCRevisionChange(relativeFileName, string.IsNullOrEmpty(change.OldRelativeFilePath) ? change.OldRelativeFilePath
                                : PathHelper.GetRelativePath(repDir, PathHelper.GetAbsolutePath(mainRepositoryPath, change.OldRelativeFilePath)), targetRevision.ChangeType);
                            targetRevisionId = repId;
                        }
                    }
                }

                // mainRepositoryId must be the Id of one of the repositories. Otherwise this
                // lookup throws KeyNotFoundException for changes that stay with the main
                // repository.
                revSets[targetRevisionId].Changes.Add(targetRevision);
            }

            // ToList copies the keys first, because entries cannot be removed from a dictionary
            // while it is being enumerated.
            foreach (var changeSetId in revSets.Where(e => e.Value.Changes.Count == 0).Select(e => e.Key).ToList())
            {
                revSets.Remove(changeSetId);
            }

            return revSets;
        }
    }
}
