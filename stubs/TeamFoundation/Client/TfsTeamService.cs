// Stand-in for the TFS client (Microsoft.TeamFoundation.Client.TfsTeamService), written from the
// project's callers in 009_TeamFoundation. Not Microsoft's code. Reads the teams the stand-in's
// in-memory server keeps (InMemoryTeamFoundationServer.AddTeam).
using System;
using System.Collections.Generic;
using System.Linq;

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
      return connection.Server.ReadTeam(teamId);
    }

    public IEnumerable<TeamFoundationTeam> QueryTeams(string projectUri)
    {
      InMemoryTeamFoundationServer server = connection.Server;
      return server.GetApplicationGroups(projectUri, true).Select(team => server.ReadTeam(team.TeamFoundationId)).ToArray();
    }
  }
}
