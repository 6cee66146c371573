// Part of the stand-in for the TFS client written from the project's callers in 009_TeamFoundation
// (not Microsoft's code, no such type in the real client). A real Team Foundation Server can't be
// had, so this is the server the stand-in's connections reach: a project collection at one address
// that keeps its version control (changesets, items, workspaces, pending changes, shelvesets) and its
// identities (users, the team projects' application groups and teams, as an administrator adds them)
// in memory for the life of the process. Connections to an address with no started server fail.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Client
{
  public sealed class InMemoryTeamFoundationServer : IDisposable
  {
    private static readonly Dictionary<string, InMemoryTeamFoundationServer> servers =
      new Dictionary<string, InMemoryTeamFoundationServer>(StringComparer.OrdinalIgnoreCase);

    private readonly Uri uri;
    private readonly VersionControlRepository versionControl;
    private readonly List<TeamFoundationIdentity> identities = new List<TeamFoundationIdentity>();
    private readonly Dictionary<Guid, string> groupScopes = new Dictionary<Guid, string>();
    private readonly HashSet<Guid> teamIds = new HashSet<Guid>();
    private bool isStopped;

    private InMemoryTeamFoundationServer(Uri uri)
    {
      this.uri = uri;
      versionControl = new VersionControlRepository(Environment.UserName);
    }

    public Uri Uri
    {
      get { return uri; }
    }

    internal VersionControlRepository VersionControl
    {
      get { return versionControl; }
    }

    internal bool IsStopped
    {
      get { return isStopped; }
    }

    /// <summary>
    /// Starts an empty project collection at <paramref name="collectionUri"/>; its first changeset
    /// creates the root folder $/ as a new server's does.
    /// </summary>
    public static InMemoryTeamFoundationServer Start(Uri collectionUri)
    {
      if (collectionUri == null)
        throw new ArgumentNullException("collectionUri");
      lock (servers)
      {
        var key = GetKey(collectionUri);
        if (servers.ContainsKey(key))
          throw new InvalidOperationException("A server is already started at " + collectionUri + ".");
        var server = new InMemoryTeamFoundationServer(collectionUri);
        servers.Add(key, server);
        return server;
      }
    }

    /// <summary>
    /// Adds a user to the server's directory: <paramref name="accountName"/> and <paramref name="mail"/>
    /// are the identity's Account and Mail attributes; it gets a TeamFoundationId of its own.
    /// </summary>
    public TeamFoundationIdentity AddUser(IdentityDescriptor descriptor, string accountName, string displayName, string mail)
    {
      var attributes = new Dictionary<string, string> { { "Account", accountName }, { "Mail", mail } };
      var user = new TeamFoundationIdentity(descriptor, Guid.NewGuid(), displayName, false, new IdentityDescriptor[0], attributes);
      lock (identities)
        identities.Add(user);
      return user;
    }

    /// <summary>
    /// Adds an application group of the team project <paramref name="teamProject"/> (a folder $/Name
    /// checked in before) with the given members, users or groups.
    /// </summary>
    public TeamFoundationIdentity AddApplicationGroup(string teamProject, string name, params TeamFoundationIdentity[] members)
    {
      string projectUri;
      lock (versionControl.SyncRoot)
      {
        Guid projectId = versionControl.GetTeamProjectId(teamProject);
        if (projectId == Guid.Empty)
          throw new ArgumentException("The server holds no team project " + teamProject + ".", "teamProject");
        projectUri = new TeamProject(teamProject, projectId).ArtifactUri.ToString();
      }
      var attributes = new Dictionary<string, string> { { "Account", "[" + teamProject + "]\\" + name } };
      var group = new TeamFoundationIdentity(new IdentityDescriptor("Microsoft.TeamFoundation.Identity", projectUri + "\\" + name),
        Guid.NewGuid(), name, true, members.Select(member => member.Descriptor).ToArray(), attributes);
      lock (identities)
      {
        identities.Add(group);
        groupScopes.Add(group.TeamFoundationId, projectUri);
      }
      return group;
    }

    /// <summary>
    /// Adds a team of the team project <paramref name="teamProject"/>: an application group of the
    /// project that the team service lists too.
    /// </summary>
    public TeamFoundationIdentity AddTeam(string teamProject, string name, params TeamFoundationIdentity[] members)
    {
      TeamFoundationIdentity team = AddApplicationGroup(teamProject, name, members);
      lock (identities)
        teamIds.Add(team.TeamFoundationId);
      return team;
    }

    /// <summary>The first identity that matches, with its members as <paramref name="queryMembership"/> asks; null if none.</summary>
    internal TeamFoundationIdentity ReadIdentity(Func<TeamFoundationIdentity, bool> match, MembershipQuery queryMembership)
    {
      lock (identities)
      {
        TeamFoundationIdentity identity = identities.FirstOrDefault(match);
        if (identity == null || queryMembership == MembershipQuery.Direct)
          return identity;
        var members = new List<IdentityDescriptor>();
        if (queryMembership != MembershipQuery.None)
          AddMembersExpanded(identity, members);
        return identity.WithMembers(members.ToArray());
      }
    }

    /// <summary>The application groups (or only the teams) of the team project with the URI <paramref name="projectUri"/>.</summary>
    internal TeamFoundationIdentity[] GetApplicationGroups(string projectUri, bool teamsOnly)
    {
      lock (identities)
        return identities.Where(identity => groupScopes.ContainsKey(identity.TeamFoundationId)
          && string.Equals(groupScopes[identity.TeamFoundationId], projectUri, StringComparison.OrdinalIgnoreCase)
          && (!teamsOnly || teamIds.Contains(identity.TeamFoundationId))).ToArray();
    }

    internal TeamFoundationTeam ReadTeam(Guid teamId)
    {
      lock (identities)
      {
        TeamFoundationIdentity team = identities.FirstOrDefault(identity => identity.TeamFoundationId == teamId && teamIds.Contains(teamId));
        return team == null ? null : new TeamFoundationTeam(team, groupScopes[teamId]);
      }
    }

    internal static bool IsSame(IdentityDescriptor descriptor, IdentityDescriptor other)
    {
      return string.Equals(descriptor.IdentityType, other.IdentityType, StringComparison.OrdinalIgnoreCase)
        && string.Equals(descriptor.Identifier, other.Identifier, StringComparison.OrdinalIgnoreCase);
    }

    private void AddMembersExpanded(TeamFoundationIdentity group, List<IdentityDescriptor> members)
    {
      foreach (IdentityDescriptor descriptor in group.Members)
      {
        if (members.Any(member => IsSame(member, descriptor)))
          continue;
        members.Add(descriptor);
        TeamFoundationIdentity member = identities.FirstOrDefault(identity => IsSame(identity.Descriptor, descriptor));
        if (member != null)
          AddMembersExpanded(member, members);
      }
    }

    public void Dispose()
    {
      lock (servers)
      {
        InMemoryTeamFoundationServer server;
        var key = GetKey(uri);
        if (servers.TryGetValue(key, out server) && server == this)
          servers.Remove(key);
        isStopped = true;
      }
    }

    internal static InMemoryTeamFoundationServer Find(Uri collectionUri)
    {
      lock (servers)
      {
        InMemoryTeamFoundationServer server;
        return servers.TryGetValue(GetKey(collectionUri), out server) ? server : null;
      }
    }

    private static string GetKey(Uri collectionUri)
    {
      return collectionUri.AbsoluteUri.TrimEnd('/');
    }
  }
}
