// Part of the stand-in for the TFS client written from the project's callers in 009_TeamFoundation
// (not Microsoft's code, no such type in the real client). A real Team Foundation Server can't be
// had, so this is the server the stand-in's connections reach: a project collection at one address
// that keeps its version control (changesets, items, workspaces, pending changes, shelvesets) in
// memory for the life of the process. Connections to an address with no started server fail.
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Client
{
  public sealed class InMemoryTeamFoundationServer : IDisposable
  {
    private static readonly Dictionary<string, InMemoryTeamFoundationServer> servers =
      new Dictionary<string, InMemoryTeamFoundationServer>(StringComparer.OrdinalIgnoreCase);

    private readonly Uri uri;
    private readonly VersionControlRepository versionControl;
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
