// Stand-in for the TFS client (Microsoft.TeamFoundation.VersionControl.Client.Workspace), written
// from the project's callers in 009_TeamFoundation. Not Microsoft's code. A workspace maps server
// folders to local folders and keeps its pending changes in memory; files are read from the local
// folders at check-in and shelving, and the base content is written back when a change is undone.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
  public sealed class Workspace
  {
    private readonly VersionControlServer server;
    private readonly List<KeyValuePair<string, string>> mappings = new List<KeyValuePair<string, string>>();
    private readonly List<PendingChange> pendingChanges = new List<PendingChange>();

    internal Workspace(VersionControlServer server, string name, string owner)
    {
      this.server = server;
      Name = name;
      OwnerName = owner;
    }

    public string Name { get; private set; }

    public string OwnerName { get; private set; }

    public VersionControlServer VersionControlServer
    {
      get { return server; }
    }

    private VersionControlRepository Repository
    {
      get { return server.Repository; }
    }

    /// <summary>Maps the server folder <paramref name="teamProject"/> to the local folder <paramref name="sourceProject"/>.</summary>
    public void Map(string teamProject, string sourceProject)
    {
      if (!ServerPath.IsServerPath(teamProject))
        throw new ArgumentException("'" + teamProject + "' is not a server path ($/...).", "teamProject");
      var serverItem = ServerPath.Canonicalize(teamProject);
      var localItem = LocalPath.Canonicalize(sourceProject);
      lock (Repository.SyncRoot)
      {
        mappings.RemoveAll(m => ServerPath.Equals(m.Key, serverItem));
        mappings.Add(new KeyValuePair<string, string>(serverItem, localItem));
      }
    }

    public TeamProject GetTeamProjectForLocalPath(string localPath)
    {
      var serverItem = TryGetServerItemForLocalItem(localPath);
      return serverItem == null ? null : server.TryGetTeamProjectForServerPath(serverItem);
    }

    public PendingChange[] GetPendingChanges()
    {
      lock (Repository.SyncRoot)
        return pendingChanges.ToArray();
    }

    /// <summary>Pends the add of a local file or folder (and of its parent folders missing on the server).</summary>
    public int PendAdd(string path)
    {
      lock (Repository.SyncRoot)
      {
        var localItem = LocalPath.Canonicalize(path);
        var serverItem = TryGetServerItemForLocalItem(localItem);
        if (serverItem == null)
          return 0;
        ItemType itemType;
        if (File.Exists(localItem))
          itemType = ItemType.File;
        else if (Directory.Exists(localItem))
          itemType = ItemType.Folder;
        else
          return 0;
        if (Repository.GetLatest(serverItem) != null || FindPending(serverItem) != null)
          return 0;
        var parents = new Stack<string>();
        for (var parent = ServerPath.GetParent(serverItem); parent != null && Repository.GetLatest(parent) == null && FindPending(parent) == null; parent = ServerPath.GetParent(parent))
          parents.Push(parent);
        var count = 0;
        while (parents.Count > 0)
        {
          var parent = parents.Pop();
          pendingChanges.Add(new PendingChange(parent, TryGetLocalItemForServerItem(parent), ChangeType.Add, ItemType.Folder, null, null));
          count++;
        }
        pendingChanges.Add(new PendingChange(serverItem, localItem, ChangeType.Add, itemType, null, null));
        return count + 1;
      }
    }

    /// <summary>Pends an edit of a file that is on the server (a server path or a mapped local path).</summary>
    public int PendEdit(string path)
    {
      lock (Repository.SyncRoot)
      {
        var serverItem = ResolveServerItem(path);
        if (serverItem == null)
          return 0;
        var pending = FindPending(serverItem);
        if (pending != null)
        {
          if ((pending.ChangeType & ChangeType.Delete) != 0)
            return 0;
          if ((pending.ChangeType & ChangeType.Add) == 0)
            pending.ChangeType |= ChangeType.Edit;
          return 1;
        }
        var version = Repository.GetLatest(serverItem);
        if (version == null || version.ItemType != ItemType.File)
          return 0;
        pendingChanges.Add(new PendingChange(version.ServerItem, TryGetLocalItemForServerItem(serverItem), ChangeType.Edit, ItemType.File, null, version.Content));
        return 1;
      }
    }

    /// <summary>Pends the delete of an item that is on the server; the local file or folder is deleted.</summary>
    public int PendDelete(string path)
    {
      lock (Repository.SyncRoot)
      {
        var serverItem = ResolveServerItem(path);
        if (serverItem == null)
          return 0;
        var version = Repository.GetLatest(serverItem);
        if (version == null)
          return 0;
        var pending = FindPending(serverItem);
        if (pending != null)
        {
          if (pending.ChangeType != ChangeType.Edit)
            return 0;
          pendingChanges.Remove(pending);
        }
        var localItem = TryGetLocalItemForServerItem(serverItem);
        pendingChanges.Add(new PendingChange(version.ServerItem, localItem, ChangeType.Delete, version.ItemType, null, version.Content));
        if (localItem != null)
        {
          if (File.Exists(localItem))
            File.Delete(localItem);
          else if (Directory.Exists(localItem))
            Directory.Delete(localItem, true);
        }
        return 1;
      }
    }

    /// <summary>Pends the rename of a file that is on the server; the local file is moved.</summary>
    public int PendRename(string oldPath, string newPath)
    {
      lock (Repository.SyncRoot)
      {
        var oldItem = ResolveServerItem(oldPath);
        var newItem = ResolveServerItem(newPath);
        if (oldItem == null || newItem == null)
          return 0;
        var version = Repository.GetLatest(oldItem);
        if (version == null || version.ItemType != ItemType.File || Repository.GetLatest(newItem) != null || FindPending(newItem) != null)
          return 0;
        var changeType = ChangeType.Rename;
        var pending = FindPending(oldItem);
        if (pending != null)
        {
          if (pending.ChangeType != ChangeType.Edit)
            return 0;
          changeType |= ChangeType.Edit;
          pendingChanges.Remove(pending);
        }
        var oldLocal = TryGetLocalItemForServerItem(oldItem);
        var newLocal = TryGetLocalItemForServerItem(newItem);
        if (oldLocal != null && newLocal != null && File.Exists(oldLocal))
        {
          Directory.CreateDirectory(Path.GetDirectoryName(newLocal));
          File.Move(oldLocal, newLocal);
        }
        pendingChanges.Add(new PendingChange(newItem, newLocal, changeType, ItemType.File, version.ServerItem, version.Content));
        return 1;
      }
    }

    /// <summary>Undoes pending changes of this workspace; edited, deleted and renamed files get their base content back.</summary>
    public int Undo(PendingChange[] changes)
    {
      if (changes == null)
        throw new ArgumentNullException("changes");
      lock (Repository.SyncRoot)
      {
        var count = 0;
        foreach (var change in changes)
        {
          if (!pendingChanges.Remove(change))
            continue;
          count++;
          RestoreLocalItem(change);
        }
        return count;
      }
    }

    /// <summary>Checks in pending changes of this workspace as a new changeset; returns its number (0 when there is nothing to check in).</summary>
    public int CheckIn(PendingChange[] changes, string comment)
    {
      if (changes == null || changes.Length == 0)
        return 0;
      lock (Repository.SyncRoot)
      {
        CheckPending(changes);
        var entries = changes.Select(c => new CommitEntry(c.ServerItem, c.ItemType, c.ChangeType, ReadContent(c),
          (c.ChangeType & ChangeType.Rename) != 0 ? c.SourceServerItem : null)).ToList();
        var changesetId = Repository.Commit(server.AuthorizedUser, comment, entries);
        foreach (var change in changes)
          pendingChanges.Remove(change);
        return changesetId;
      }
    }

    public void Shelve(Shelveset shelveset, PendingChange[] changes, ShelvingOptions options)
    {
      if (shelveset == null)
        throw new ArgumentNullException("shelveset");
      if (changes == null)
        throw new ArgumentNullException("changes");
      if (shelveset.VersionControlServer.Repository != Repository)
        throw new ArgumentException("The shelveset belongs to another server.", "shelveset");
      lock (Repository.SyncRoot)
      {
        CheckPending(changes);
        var existing = Repository.Shelvesets.FirstOrDefault(r =>
          string.Equals(r.Shelveset.Name, shelveset.Name, StringComparison.OrdinalIgnoreCase) &&
          string.Equals(r.Shelveset.OwnerName, shelveset.OwnerName, StringComparison.OrdinalIgnoreCase));
        if (existing != null)
        {
          if ((options & ShelvingOptions.Replace) == 0)
            throw new TeamFoundationServerException("The shelveset " + shelveset.Name + ";" + shelveset.OwnerName + " already exists.");
          Repository.Shelvesets.Remove(existing);
        }
        var shelved = changes.Select(c => c.CloneShelved(ReadContent(c))).ToArray();
        shelveset.CreationDate = DateTime.Now;
        Repository.Shelvesets.Add(new ShelvesetRecord(shelveset, shelved));
        if ((options & ShelvingOptions.Move) != 0)
          Undo(changes);
      }
    }

    internal string TryGetServerItemForLocalItem(string localItem)
    {
      if (string.IsNullOrEmpty(localItem))
        return null;
      var fullPath = LocalPath.Canonicalize(localItem);
      string result = null;
      var matchLength = -1;
      lock (Repository.SyncRoot)
      {
        foreach (var mapping in mappings)
        {
          var relative = LocalPath.GetRelative(mapping.Value, fullPath);
          if (relative != null && mapping.Value.Length > matchLength)
          {
            matchLength = mapping.Value.Length;
            result = ServerPath.Combine(mapping.Key, relative.Replace(Path.DirectorySeparatorChar, '/'));
          }
        }
      }
      return result;
    }

    internal string TryGetLocalItemForServerItem(string serverItem)
    {
      string result = null;
      var matchLength = -1;
      lock (Repository.SyncRoot)
      {
        foreach (var mapping in mappings)
        {
          if (!ServerPath.IsUnder(serverItem, mapping.Key, RecursionType.Full) || mapping.Key.Length <= matchLength)
            continue;
          matchLength = mapping.Key.Length;
          var relative = ServerPath.Equals(serverItem, mapping.Key)
            ? string.Empty
            : serverItem.Substring(mapping.Key == ServerPath.Root ? ServerPath.Root.Length : mapping.Key.Length + 1);
          result = relative.Length == 0 ? mapping.Value : Path.Combine(mapping.Value, relative.Replace('/', Path.DirectorySeparatorChar));
        }
      }
      return result;
    }

    private string ResolveServerItem(string path)
    {
      if (string.IsNullOrEmpty(path))
        return null;
      return ServerPath.IsServerPath(path) ? ServerPath.Canonicalize(path) : TryGetServerItemForLocalItem(path);
    }

    private PendingChange FindPending(string serverItem)
    {
      return pendingChanges.FirstOrDefault(c => ServerPath.Equals(c.ServerItem, serverItem));
    }

    private void CheckPending(PendingChange[] changes)
    {
      foreach (var change in changes)
      {
        if (!pendingChanges.Contains(change))
          throw new ArgumentException("The change on " + (change == null ? "(null)" : change.ServerItem) + " is not pending in workspace " + Name + ".", "changes");
      }
    }

    private static byte[] ReadContent(PendingChange change)
    {
      if (change.ItemType != ItemType.File || (change.ChangeType & ChangeType.Delete) != 0)
        return null;
      if (change.LocalItem == null)
        throw new InvalidOperationException("The pending change on " + change.ServerItem + " has no local file.");
      return File.ReadAllBytes(change.LocalItem);
    }

    private void RestoreLocalItem(PendingChange change)
    {
      if ((change.ChangeType & ChangeType.Rename) != 0)
      {
        var sourceLocal = TryGetLocalItemForServerItem(change.SourceServerItem);
        if (sourceLocal == null)
          return;
        if (change.LocalItem != null && File.Exists(change.LocalItem))
          File.Delete(change.LocalItem);
        WriteFile(sourceLocal, change.BaseContent);
        return;
      }
      if ((change.ChangeType & (ChangeType.Edit | ChangeType.Delete)) != 0 && (change.ChangeType & ChangeType.Add) == 0 &&
          change.ItemType == ItemType.File && change.LocalItem != null)
      {
        WriteFile(change.LocalItem, change.BaseContent);
      }
      // Undoing an add leaves the local item where it is.
    }

    private static void WriteFile(string path, byte[] content)
    {
      if (content == null)
        return;
      Directory.CreateDirectory(Path.GetDirectoryName(path));
      File.WriteAllBytes(path, content);
    }
  }
}
