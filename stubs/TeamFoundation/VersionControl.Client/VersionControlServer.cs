// Stand-in for the TFS client (Microsoft.TeamFoundation.VersionControl.Client.VersionControlServer),
// written from the project's callers in 009_TeamFoundation. Not Microsoft's code. It answers from
// the in-memory store of the InMemoryTeamFoundationServer its connection reached: history, items,
// shelvesets, workspaces and team projects (the first-level folders $/Name).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
  public sealed class VersionControlServer
  {
    private readonly TfsConnection connection;
    private readonly VersionControlRepository repository;

    internal VersionControlServer(TfsConnection connection, VersionControlRepository repository)
    {
      this.connection = connection;
      this.repository = repository;
    }

    internal VersionControlRepository Repository
    {
      get { return repository; }
    }

    public string AuthorizedUser
    {
      get { return connection.AuthorizedUserName; }
    }

    public Workspace CreateWorkspace(string name, string owner)
    {
      if (string.IsNullOrEmpty(name))
        throw new ArgumentNullException("name");
      owner = owner ?? AuthorizedUser;
      lock (repository.SyncRoot)
      {
        if (repository.Workspaces.Any(w => string.Equals(w.Name, name, StringComparison.OrdinalIgnoreCase) &&
                                           string.Equals(w.OwnerName, owner, StringComparison.OrdinalIgnoreCase)))
          throw new TeamFoundationServerException("The workspace " + name + ";" + owner + " already exists.");
        var workspace = new Workspace(this, name, owner);
        repository.Workspaces.Add(workspace);
        return workspace;
      }
    }

    public Workspace TryGetWorkspace(string localPath)
    {
      lock (repository.SyncRoot)
        return repository.Workspaces.FirstOrDefault(w => w.TryGetServerItemForLocalItem(localPath) != null);
    }

    public TeamProject[] GetAllTeamProjects(bool refresh)
    {
      lock (repository.SyncRoot)
      {
        var result = new List<TeamProject>();
        foreach (var path in repository.ItemPaths)
        {
          if (path == ServerPath.Root || ServerPath.GetParent(path) != ServerPath.Root)
            continue;
          var version = repository.GetLatest(path);
          if (version != null && version.ItemType == ItemType.Folder)
          {
            var name = ServerPath.GetTeamProjectName(version.ServerItem);
            result.Add(new TeamProject(name, repository.GetTeamProjectId(name)));
          }
        }
        return result.OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase).ToArray();
      }
    }

    public TeamProject TryGetTeamProject(string name)
    {
      return GetAllTeamProjects(false).FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    public TeamProject TryGetTeamProjectForServerPath(string serverPath)
    {
      if (!ServerPath.IsServerPath(serverPath))
        return null;
      var name = ServerPath.GetTeamProjectName(ServerPath.Canonicalize(serverPath));
      return name == null ? null : TryGetTeamProject(name);
    }

    public IEnumerable QueryHistory(string path, VersionSpec version, int deletionId, RecursionType recursion, string user,
      VersionSpec versionFrom, VersionSpec versionTo, int maxCount, bool includeChanges, bool slotMode)
    {
      return QueryHistory(path, version, deletionId, recursion, user, versionFrom, versionTo, maxCount, includeChanges, slotMode, false);
    }

    /// <summary>
    /// Changesets newest first that changed <paramref name="path"/> (a server path or a local path in a
    /// mapped workspace folder) within <paramref name="recursion"/>, up to <paramref name="version"/>,
    /// between <paramref name="versionFrom"/> and <paramref name="versionTo"/>, by <paramref name="user"/>
    /// when given. With <paramref name="includeChanges"/> each holds its changes below the path.
    /// </summary>
    public IEnumerable QueryHistory(string path, VersionSpec version, int deletionId, RecursionType recursion, string user,
      VersionSpec versionFrom, VersionSpec versionTo, int maxCount, bool includeChanges, bool slotMode, bool includeDownloadInfo)
    {
      lock (repository.SyncRoot)
      {
        var serverItem = ResolveServerItem(path);
        var upper = (version ?? VersionSpec.Latest).Resolve(repository);
        var from = versionFrom == null ? 0 : versionFrom.Resolve(repository);
        var to = versionTo == null ? int.MaxValue : versionTo.Resolve(repository);
        var result = new List<Changeset>();
        foreach (var record in repository.Changesets.Reverse())
        {
          if (result.Count >= maxCount)
            break;
          if (record.Id > upper || record.Id < from || record.Id > to)
            continue;
          if (!string.IsNullOrEmpty(user) && !string.Equals(record.Owner, user, StringComparison.OrdinalIgnoreCase))
            continue;
          var changes = record.Changes.Where(c => ServerPath.IsUnder(c.Version.ServerItem, serverItem, recursion) ||
                                                  c.SourceServerItem != null && ServerPath.IsUnder(c.SourceServerItem, serverItem, recursion)).ToList();
          if (changes.Count == 0)
            continue;
          result.Add(new Changeset(record, includeChanges ? changes.Select(c => new Change(c)).ToArray() : new Change[0]));
        }
        return result;
      }
    }

    public Shelveset[] QueryShelvesets(string shelvesetName, string shelvesetOwner)
    {
      lock (repository.SyncRoot)
        return FindShelvesets(shelvesetName, shelvesetOwner).Select(r => r.Shelveset).ToArray();
    }

    public PendingSet[] QueryShelvedChanges(string shelvesetName, string shelvesetOwner)
    {
      return QueryShelvedChanges(shelvesetName, shelvesetOwner, null, false);
    }

    public PendingSet[] QueryShelvedChanges(string shelvesetName, string shelvesetOwner, ItemSpec[] itemSpecs, bool includeDownloadInfo)
    {
      lock (repository.SyncRoot)
      {
        var specs = itemSpecs == null
          ? null
          : itemSpecs.Select(s => Tuple.Create(ResolveServerItem(s.Item), s.RecursionType)).ToList();
        return FindShelvesets(shelvesetName, shelvesetOwner)
          .Select(r => new PendingSet(r.Shelveset.Name, r.Shelveset.OwnerName,
            r.Changes.Where(c => specs == null || specs.Any(s => ServerPath.IsUnder(c.ServerItem, s.Item1, s.Item2))).ToArray()))
          .ToArray();
      }
    }

    public ItemSet GetItems(string path, VersionSpec version, RecursionType recursion)
    {
      return GetItems(path, version, recursion, DeletedState.NonDeleted, ItemType.Any);
    }

    public ItemSet GetItems(string path, VersionSpec version, RecursionType recursion, DeletedState deletedState, ItemType itemType)
    {
      lock (repository.SyncRoot)
      {
        var serverItem = ResolveServerItem(path);
        var changesetId = (version ?? VersionSpec.Latest).Resolve(repository);
        var result = new List<Item>();
        foreach (var itemPath in repository.ItemPaths)
        {
          if (!ServerPath.IsUnder(itemPath, serverItem, recursion))
            continue;
          var itemVersion = repository.GetVersion(itemPath, changesetId);
          if (itemVersion == null)
            continue;
          if (deletedState == DeletedState.NonDeleted && itemVersion.IsDeleted || deletedState == DeletedState.Deleted && !itemVersion.IsDeleted)
            continue;
          if (itemType != ItemType.Any && itemVersion.ItemType != itemType)
            continue;
          result.Add(new Item(itemVersion));
        }
        return new ItemSet(result.OrderBy(i => i.ServerItem, StringComparer.OrdinalIgnoreCase).ToArray());
      }
    }

    private IEnumerable<ShelvesetRecord> FindShelvesets(string shelvesetName, string shelvesetOwner)
    {
      return repository.Shelvesets.Where(r =>
        (shelvesetName == null || string.Equals(r.Shelveset.Name, shelvesetName, StringComparison.OrdinalIgnoreCase)) &&
        (shelvesetOwner == null || string.Equals(r.Shelveset.OwnerName, shelvesetOwner, StringComparison.OrdinalIgnoreCase))).ToList();
    }

    private string ResolveServerItem(string path)
    {
      if (string.IsNullOrEmpty(path))
        throw new ArgumentNullException("path");
      if (ServerPath.IsServerPath(path))
        return ServerPath.Canonicalize(path);
      var serverItem = repository.Workspaces.Select(w => w.TryGetServerItemForLocalItem(path)).FirstOrDefault(s => s != null);
      if (serverItem == null)
        throw new ArgumentException("'" + path + "' is neither a server path ($/...) nor inside a mapped workspace folder.", "path");
      return serverItem;
    }
  }
}
