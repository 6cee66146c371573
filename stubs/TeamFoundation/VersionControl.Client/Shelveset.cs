// Stand-in for the TFS client (Microsoft.TeamFoundation.VersionControl.Client.Shelveset, PendingSet
// and WorkItemCheckinInfo), written from the project's callers in 009_TeamFoundation. Not
// Microsoft's code.
using System;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
  public sealed class Shelveset
  {
    public Shelveset(VersionControlServer sourceControl, string name, string owner)
    {
      if (sourceControl == null)
        throw new ArgumentNullException("sourceControl");
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");
      VersionControlServer = sourceControl;
      Name = name;
      OwnerName = owner ?? sourceControl.AuthorizedUser;
    }

    internal VersionControlServer VersionControlServer { get; private set; }

    public string Name { get; private set; }

    public string OwnerName { get; private set; }

    public string Comment { get; set; }

    public DateTime CreationDate { get; internal set; }

    public WorkItemCheckinInfo[] WorkItemInfo { get; set; }
  }

  public sealed class PendingSet
  {
    internal PendingSet(string name, string ownerName, PendingChange[] pendingChanges)
    {
      Name = name;
      OwnerName = ownerName;
      PendingChanges = pendingChanges;
    }

    public string Name { get; private set; }

    public string OwnerName { get; private set; }

    public PendingChange[] PendingChanges { get; private set; }
  }

  public sealed class WorkItemCheckinInfo
  {
    public WorkItemCheckinInfo(WorkItem workItem, WorkItemCheckinAction checkinAction)
    {
      WorkItem = workItem;
      CheckinAction = checkinAction;
    }

    public WorkItem WorkItem { get; private set; }

    public WorkItemCheckinAction CheckinAction { get; private set; }
  }
}
