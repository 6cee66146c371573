/*
 * Identifies a file at a revision within a working directory, and is suited to use as a hash key.
 * The constructor canonicalises both paths and turns a null revision into an empty string.
 * Equality compares the three strings ignoring case plus the all-revisions flag. The hash is
 * computed once from lower-cased values, so keys that differ only in letter case hash alike.
 */
using System;

using Devart.Common;

namespace Devart.ReviewAssistant {
  public class RepositoryFileKey : IEquatable<RepositoryFileKey> {
    private readonly int _hashCode;
    private string _workingDirectory;
    private string _relativePath;
    private string _revision;
    private bool _showCommentsFromAllRevisions;

    public RepositoryFileKey(string workingDirectory, string relativePath, string revision) : this(workingDirectory, relativePath, revision, false) { }

    public RepositoryFileKey(string workingDirectory, string relativePath, string revision, bool showCommentsFromAllRevisions) {
      WorkingDirectory = PathHelper.GetCanonicalDirectoryPath(workingDirectory);
      RelativePath = PathHelper.GetCanonicalFilePath(relativePath);
      // Null and empty revisions therefore produce equal keys.
      Revision = revision ?? string.Empty;
      ShowCommentsFromAllRevisions = showCommentsFromAllRevisions;
      // XOR of the four parts, where the flag adds 1 or 0. Lower-casing first keeps hashes
      // consistent with the case-insensitive Equals.
      _hashCode = (WorkingDirectory.ToLowerInvariant().GetHashCode()) ^ RelativePath.ToLowerInvariant().GetHashCode() ^ Revision.ToLowerInvariant().GetHashCode() ^ ShowCommentsFromAllRevisions.GetHashCode();
    }

    public string WorkingDirectory {
      get { return _workingDirectory; }
      private set { _workingDirectory = value; }
    }

    public string RelativePath {
      get { return _relativePath; }

      private set { _relativePath = value; }
    }

    public string Revision {
      get { return _revision; }
      private set { _revision = value; }
    }

    public bool ShowCommentsFromAllRevisions {
      get { return _showCommentsFromAllRevisions; }

      private set { _showCommentsFromAllRevisions = value; }
    }

    public static bool Equals(RepositoryFileKey key1, RepositoryFileKey key2) {
      // Two identical references, including two nulls, are equal. A null first key is unequal to
      // anything else; otherwise the instance comparison decides.
      if (ReferenceEquals(key1, key2)) {
        return true;
      }
      if (key1 != null) {
        return key1.Equals(key2);
      }
      return false;
    }

    public override int GetHashCode() {
      return _hashCode;
    }

    #region IEquatable<RepositoryFileKey> Members

    public bool Equals(RepositoryFileKey other) {
      return other != null && WorkingDirectory.Equals(other.WorkingDirectory, StringComparison.InvariantCultureIgnoreCase) && RelativePath.Equals(other.RelativePath, StringComparison.InvariantCultureIgnoreCase)
             && Revision.Equals(other.Revision, StringComparison.InvariantCultureIgnoreCase) && ShowCommentsFromAllRevisions == other.ShowCommentsFromAllRevisions;
    }

    #endregion

    #region Overrides of Object

    public override bool Equals(object obj) {
      // Any object that is not a RepositoryFileKey becomes null here and compares unequal.
      return Equals(obj as RepositoryFileKey);
    }

    #endregion
  }
}
