/*
 * Members of TfsConnection that its code calls but the repository does not hold, written from the
 * calls: TrimPath (the path without surrounding blanks and trailing separators, as ToRelativePath and
 * ToAbsolutePath join server paths) and AddCachedChange (files a change under its revision in the
 * map that MergeRevisionChanges then reads).
 */
using System.Collections.Generic;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant.TeamFoundation
{
  public partial class TfsConnection
  {
    private static string TrimPath(string path)
    {
      if (path == null)
      {
        return null;
      }
      return path.Trim().TrimEnd('/', '\\');
    }

    private static void AddCachedChange(RevisionToChangesDictionary revisionToChanges, string revisionId,
      VCRevisionChange change)
    {
      IList<VCRevisionChange> changes;
      if (!revisionToChanges.TryGetValue(revisionId, out changes))
      {
        changes = new List<VCRevisionChange>();
        revisionToChanges.Add(revisionId, changes);
      }
      changes.Add(change);
    }
  }
}
