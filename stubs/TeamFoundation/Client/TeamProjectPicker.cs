// Stand-in for the TFS client (Microsoft.TeamFoundation.Client.TeamProjectPicker and
// TeamProjectPickerMode), written from the project's callers in 009_TeamFoundation. Not
// Microsoft's code. The real dialog lists the Team Foundation Servers known to Team Explorer and
// their projects; the stand-in knows no server list, so ShowDialog fails as an unreachable server does.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.TeamFoundation.Server;

namespace Microsoft.TeamFoundation.Client
{
  public enum TeamProjectPickerMode
  {
    NoProject,
    SingleProject,
    MultiProject
  }

  public class TeamProjectPicker : IDisposable
  {
    private readonly TeamProjectPickerMode mode;
    private readonly bool disableCollectionChange;

    public TeamProjectPicker(TeamProjectPickerMode mode, bool disableCollectionChange)
    {
      this.mode = mode;
      this.disableCollectionChange = disableCollectionChange;
    }

    public event CancelEventHandler AcceptButtonClick;

    public string Text { get; set; }

    public string AcceptButtonText { get; set; }

    public ProjectInfo[] SelectedProjects { get; private set; }

    public TfsTeamProjectCollection SelectedTeamProjectCollection { get; private set; }

    public DialogResult ShowDialog()
    {
      throw new TeamFoundationServiceUnavailableException(
        "The Team Foundation project picker lists the servers known to Team Explorer; the stand-in TFS client knows none and cannot contact a real server.");
    }

    public void Dispose()
    {
    }
  }
}
