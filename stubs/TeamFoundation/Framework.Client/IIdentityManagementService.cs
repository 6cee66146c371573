// Stand-in for the TFS client (Microsoft.TeamFoundation.Framework.Client.IIdentityManagementService),
// written from the project's callers in 009_TeamFoundation. Not Microsoft's code. The enums
// IdentitySearchFactor, MembershipQuery and ReadIdentityOptions are served by NuGet
// (Microsoft.VisualStudio.Services.Client, Microsoft.TeamFoundation.Framework.Common).
// Identities live in the server's directory; the stand-in's in-memory server keeps none, so the
// service a connection hands out fails every read as an unreachable server does.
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

  internal sealed class UnavailableIdentityManagementService : IIdentityManagementService
  {
    private readonly TfsConnection connection;

    public UnavailableIdentityManagementService(TfsConnection connection)
    {
      this.connection = connection;
    }

    public TeamFoundationIdentity ReadIdentity(IdentitySearchFactor factor, string factorValue, MembershipQuery queryMembership,
      ReadIdentityOptions readOptions)
    {
      throw connection.NotHeld("Reading identity " + factorValue);
    }

    public TeamFoundationIdentity[] ReadIdentities(Guid[] teamFoundationIds, MembershipQuery queryMembership)
    {
      throw connection.NotHeld("Reading identities");
    }

    public TeamFoundationIdentity[] ReadIdentities(IdentityDescriptor[] descriptors, MembershipQuery queryMembership,
      ReadIdentityOptions readOptions)
    {
      throw connection.NotHeld("Reading identities");
    }

    public TeamFoundationIdentity[] ListApplicationGroups(string scopeId, ReadIdentityOptions readOptions)
    {
      throw connection.NotHeld("Listing the application groups of " + scopeId);
    }
  }
}
