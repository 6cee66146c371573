// Stand-in for the TFS client (Microsoft.TeamFoundation.Client.TeamFoundationTeam), written from
// the project's callers in 009_TeamFoundation. Not Microsoft's code.
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;

namespace Microsoft.TeamFoundation.Client
{
  public class TeamFoundationTeam
  {
    private readonly TeamFoundationIdentity identity;
    private readonly string project;

    public TeamFoundationTeam(TeamFoundationIdentity identity, string project)
    {
      this.identity = identity;
      this.project = project;
    }

    public TeamFoundationIdentity Identity
    {
      get { return identity; }
    }

    public string Name
    {
      get { return identity.DisplayName; }
    }

    /// <summary>The URI of the team project the team belongs to.</summary>
    public string Project
    {
      get { return project; }
    }

    public TeamFoundationIdentity[] GetMembers(TfsConnection connection, MembershipQuery queryMembership)
    {
      var identityService = connection.GetService<IIdentityManagementService>();
      TeamFoundationIdentity team = identityService.ReadIdentities(new[] { identity.Descriptor }, queryMembership, ReadIdentityOptions.None)[0];
      return team == null ? new TeamFoundationIdentity[0] : identityService.ReadIdentities(team.Members, MembershipQuery.None, ReadIdentityOptions.None);
    }
  }
}
