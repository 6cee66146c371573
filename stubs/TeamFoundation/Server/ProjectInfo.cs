// Stand-in for the TFS client (Microsoft.TeamFoundation.Server.ProjectInfo), written from the
// project's callers in 009_TeamFoundation. Not Microsoft's code. ProjectState is served by NuGet
// (Microsoft.VisualStudio.Services.Client, Microsoft.TeamFoundation.Common).
using Microsoft.TeamFoundation.Common;

namespace Microsoft.TeamFoundation.Server
{
  public class ProjectInfo
  {
    public ProjectInfo(string uri, string name, ProjectState state)
    {
      Uri = uri;
      Name = name;
      Status = state;
    }

    public string Uri { get; private set; }

    public string Name { get; private set; }

    public ProjectState Status { get; private set; }
  }
}
