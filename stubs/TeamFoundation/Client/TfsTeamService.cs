// Stand-in for the TFS client (Microsoft.TeamFoundation.Client.TfsTeamService), written from the
// project's callers in 009_TeamFoundation. Not Microsoft's code. Teams are kept by the server's
// identity service; the stand-in's in-memory server keeps none.
using System;
using System.Collections.Generic;

namespace Microsoft.TeamFoundation.Client
{
  public class TfsTeamService
  {
    private readonly TfsConnection connection;

    internal TfsTeamService(TfsConnection connection)
    {
      this.connection = connection;
    }

    public TeamFoundationTeam ReadTeam(Guid teamId, IEnumerable<string> propertyNames)
    {
      throw connection.NotHeld("Reading team " + teamId);
    }

    public IEnumerable<TeamFoundationTeam> QueryTeams(string projectUri)
    {
      throw connection.NotHeld("Querying the teams of project " + projectUri);
    }
  }
}
