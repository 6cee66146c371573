// Stand-in for the TFS client (Microsoft.TeamFoundation.Client.TfsTeamProjectCollection), written
// from the project's callers in 009_TeamFoundation. Not Microsoft's code.
using System;
using Microsoft.VisualStudio.Services.Common;

namespace Microsoft.TeamFoundation.Client
{
  public class TfsTeamProjectCollection : TfsConnection
  {
    public TfsTeamProjectCollection(Uri uri)
      : base(uri, new VssCredentials())
    {
    }

    public TfsTeamProjectCollection(Uri uri, VssCredentials credentials)
      : base(uri, credentials)
    {
    }
  }
}
