// Stand-in for the TFS client (Microsoft.TeamFoundation.Framework.Client.IIdentityManagementService),
// written from the project's callers in 009_TeamFoundation. Not Microsoft's code. The enums
// IdentitySearchFactor, MembershipQuery and ReadIdentityOptions are served by NuGet
// (Microsoft.VisualStudio.Services.Client, Microsoft.TeamFoundation.Framework.Common).
// The service a connection hands out reads the identities its in-memory server keeps
// (InMemoryTeamFoundationServer.AddUser, AddApplicationGroup, AddTeam).
using System;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Common;

namespace Microsoft.TeamFoundation.Framework.Client
{
  public interface IIdentityManagementService
  {
    TeamFoundationIdentity ReadIdentity(IdentitySearchFactor factor, string factorValue, MembershipQuery queryMembership,
      ReadIdentityOptions readOptions);

    TeamFoundationIdentity[] ReadIdentities(Guid[] teamFoundationIds, MembershipQuery queryMembership);

    TeamFoundationIdentity[] ReadIdentities(IdentityDescriptor[] descriptors, MembershipQuery queryMembership,
      ReadIdentityOptions readOptions);

    TeamFoundationIdentity[] ListApplicationGroups(string scopeId, ReadIdentityOptions readOptions);
  }

  internal sealed class InMemoryIdentityManagementService : IIdentityManagementService
  {
    private readonly TfsConnection connection;

    public InMemoryIdentityManagementService(TfsConnection connection)
    {
      this.connection = connection;
    }

    public TeamFoundationIdentity ReadIdentity(IdentitySearchFactor factor, string factorValue, MembershipQuery queryMembership,
      ReadIdentityOptions readOptions)
    {
      if (factor != IdentitySearchFactor.AccountName)
        throw new NotSupportedException("The stand-in TFS client reads an identity by its account name only.");
      return connection.Server.ReadIdentity(identity =>
        string.Equals(identity.GetAttribute("Account", null), factorValue, StringComparison.OrdinalIgnoreCase), queryMembership);
    }

    public TeamFoundationIdentity[] ReadIdentities(Guid[] teamFoundationIds, MembershipQuery queryMembership)
    {
      InMemoryTeamFoundationServer server = connection.Server;
      return Array.ConvertAll(teamFoundationIds, id => server.ReadIdentity(identity => identity.TeamFoundationId == id, queryMembership));
    }

    public TeamFoundationIdentity[] ReadIdentities(IdentityDescriptor[] descriptors, MembershipQuery queryMembership,
      ReadIdentityOptions readOptions)
    {
      InMemoryTeamFoundationServer server = connection.Server;
      return Array.ConvertAll(descriptors, descriptor =>
        server.ReadIdentity(identity => InMemoryTeamFoundationServer.IsSame(identity.Descriptor, descriptor), queryMembership));
    }

    public TeamFoundationIdentity[] ListApplicationGroups(string scopeId, ReadIdentityOptions readOptions)
    {
      return Array.ConvertAll(connection.Server.GetApplicationGroups(scopeId, false), group => group.WithMembers(new IdentityDescriptor[0]));
    }
  }
}
