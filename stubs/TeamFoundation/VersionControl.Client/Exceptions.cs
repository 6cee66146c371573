// Stand-in for the TFS client (exceptions of Microsoft.TeamFoundation.VersionControl.Client),
// written from the project's callers in 009_TeamFoundation. Not Microsoft's code. The base
// TeamFoundationServerException is served by NuGet (Microsoft.VisualStudio.Services.Client).
using System;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
  [Serializable]
  public class InvalidIdentityException : TeamFoundationServerException
  {
    public InvalidIdentityException(string message)
      : base(message)
    {
    }
  }

  [Serializable]
  public class RepositoryNotFoundException : TeamFoundationServerException
  {
    public RepositoryNotFoundException(string message)
      : base(message)
    {
    }
  }
}
