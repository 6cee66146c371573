// Stand-in for the TFS client (Microsoft.TeamFoundation.VersionControl.Client.TeamProject), written
// from the project's callers in 009_TeamFoundation. Not Microsoft's code. A team project is a
// first-level folder $/Name of the in-memory server.
using System;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
  public sealed class TeamProject
  {
    internal TeamProject(string name, Guid id)
    {
      Name = name;
      ServerItem = ServerPath.Combine(ServerPath.Root, name);
      ArtifactUri = new Uri("vstfs:///Classification/TeamProject/" + id.ToString("D"));
    }

    public string Name { get; private set; }

    public string ServerItem { get; private set; }

    public Uri ArtifactUri { get; private set; }
  }
}
