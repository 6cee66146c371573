// Stand-in for the TFS client (Microsoft.TeamFoundation.WorkItemTracking.Client.WorkItem), written
// from the project's callers in 009_TeamFoundation. Not Microsoft's code. The real work item comes
// from a server's work item store; the stand-in keeps no store, so a work item is made from its id
// and title.
namespace Microsoft.TeamFoundation.WorkItemTracking.Client
{
  public sealed class WorkItem
  {
    public WorkItem(int id, string title)
    {
      Id = id;
      Title = title;
    }

    public int Id { get; private set; }

    public string Title { get; set; }
  }
}
