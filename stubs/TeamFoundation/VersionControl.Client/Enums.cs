// Stand-in for the TFS client (enums of Microsoft.TeamFoundation.VersionControl.Client), written
// from the project's callers in 009_TeamFoundation. Not Microsoft's code.
using System;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
  [Flags]
  public enum ChangeType
  {
    None = 1,
    Add = 2,
    Edit = 4,
    Rename = 16,
    Delete = 32,
    Undelete = 64,
    SourceRename = 2048
  }

  public enum ItemType
  {
    Any,
    Folder,
    File
  }

  public enum RecursionType
  {
    None,
    OneLevel,
    Full
  }

  public enum DeletedState
  {
    NonDeleted,
    Deleted,
    Any
  }

  [Flags]
  public enum ShelvingOptions
  {
    None = 0,
    Replace = 1,
    Move = 2
  }

  public enum WorkItemCheckinAction
  {
    None,
    Resolve,
    Associate
  }
}
