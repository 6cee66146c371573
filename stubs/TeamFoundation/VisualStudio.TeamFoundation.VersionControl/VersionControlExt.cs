// Stand-in for Visual Studio's Team Foundation version control extensibility
// (Microsoft.VisualStudio.TeamFoundation.VersionControl: VersionControlExt, its History window and
// VersionControlHistoryChangesetItem), written from the project's callers in 009_TeamFoundation.
// Not Microsoft's code. In Visual Studio the version control package sets the non-public static
// Instance that the caller reads by reflection; outside Visual Studio it stays null until something
// sets it (by reflection, as it is read), and the history window's selection is set in code.
using System;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.VisualStudio.TeamFoundation.VersionControl
{
  public class VersionControlExt
  {
    private readonly HistoryExt history = new HistoryExt();

    internal static VersionControlExt Instance { get; set; }

    public HistoryExt History
    {
      get { return history; }
    }
  }

  public class HistoryExt
  {
    /// <summary>The active History tool window, or null when none is open.</summary>
    public HistoryToolWindowExt ActiveWindow { get; set; }
  }

  public class HistoryToolWindowExt
  {
    public HistoryToolWindowExt(string itemPath, VersionControlHistoryChangesetItem[] selectedChangesets)
    {
      ItemPath = itemPath;
      SelectedChangesets = selectedChangesets ?? new VersionControlHistoryChangesetItem[0];
    }

    public string ItemPath { get; private set; }

    public VersionControlHistoryChangesetItem[] SelectedChangesets { get; set; }
  }

  public class VersionControlHistoryChangesetItem
  {
    public VersionControlHistoryChangesetItem(Changeset changeset)
    {
      if (changeset == null)
        throw new ArgumentNullException("changeset");
      ChangesetId = changeset.ChangesetId;
      Owner = changeset.Owner;
      CreationDate = changeset.CreationDate;
      Comment = changeset.Comment;
    }

    public int ChangesetId { get; private set; }

    public string Owner { get; private set; }

    public DateTime CreationDate { get; private set; }

    public string Comment { get; private set; }
  }
}
