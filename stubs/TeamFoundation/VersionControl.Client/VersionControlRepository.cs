// Part of the stand-in for the TFS client written from the project's callers in 009_TeamFoundation
// (not Microsoft's code): the in-memory store behind an InMemoryTeamFoundationServer's version
// control - changesets, item versions, workspaces and shelvesets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
  internal sealed class VersionControlRepository
  {
    private readonly Dictionary<string, List<ItemVersion>> items = new Dictionary<string, List<ItemVersion>>(StringComparer.OrdinalIgnoreCase);
    private readonly List<ChangesetRecord> changesets = new List<ChangesetRecord>();
    private readonly Dictionary<string, Guid> teamProjectIds = new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
    private readonly List<Workspace> workspaces = new List<Workspace>();
    private readonly List<ShelvesetRecord> shelvesets = new List<ShelvesetRecord>();
    private readonly object syncRoot = new object();

    public VersionControlRepository(string owner)
    {
      // A new server's first changeset creates the root folder.
      Commit(owner, string.Empty, new[] { new CommitEntry(ServerPath.Root, ItemType.Folder, ChangeType.Add, null, null) });
    }

    public object SyncRoot
    {
      get { return syncRoot; }
    }

    public List<Workspace> Workspaces
    {
      get { return workspaces; }
    }

    public List<ShelvesetRecord> Shelvesets
    {
      get { return shelvesets; }
    }

    public IEnumerable<ChangesetRecord> Changesets
    {
      get { return changesets; }
    }

    public int LatestChangesetId
    {
      get { return changesets.Count == 0 ? 0 : changesets[changesets.Count - 1].Id; }
    }

    public IEnumerable<string> ItemPaths
    {
      get { return items.Keys; }
    }

    public int GetChangesetIdAtDate(DateTime date)
    {
      var result = 0;
      foreach (var changeset in changesets)
      {
        if (changeset.CreationDate > date)
          break;
        result = changeset.Id;
      }
      return result;
    }

    /// <summary>The version of <paramref name="serverItem"/> in force at <paramref name="changesetId"/>, or null.</summary>
    public ItemVersion GetVersion(string serverItem, int changesetId)
    {
      List<ItemVersion> versions;
      if (!items.TryGetValue(serverItem, out versions))
        return null;
      ItemVersion result = null;
      foreach (var version in versions)
      {
        if (version.ChangesetId > changesetId)
          break;
        result = version;
      }
      return result;
    }

    public ItemVersion GetLatest(string serverItem)
    {
      var version = GetVersion(serverItem, LatestChangesetId);
      return version == null || version.IsDeleted ? null : version;
    }

    public Guid GetTeamProjectId(string name)
    {
      Guid id;
      return teamProjectIds.TryGetValue(name, out id) ? id : Guid.Empty;
    }

    public int Commit(string owner, string comment, IList<CommitEntry> entries)
    {
      var id = LatestChangesetId + 1;
      var date = DateTime.Now;
      var record = new ChangesetRecord(id, owner, date, comment);
      foreach (var entry in entries.OrderBy(e => e.ServerItem.Length))
      {
        if ((entry.ChangeType & ChangeType.Delete) != 0)
        {
          var deleted = AddVersion(entry.ServerItem, id, date, entry.ItemType, true, null);
          record.Changes.Add(new ChangeRecord(entry.ChangeType, deleted, null));
          foreach (var path in items.Keys.Where(p => ServerPath.IsUnder(p, entry.ServerItem, RecursionType.Full) && !ServerPath.Equals(p, entry.ServerItem)).ToList())
          {
            var current = GetVersion(path, id);
            if (current != null && !current.IsDeleted)
              AddVersion(path, id, date, current.ItemType, true, null);
          }
          continue;
        }
        if (entry.SourceServerItem != null)
        {
          var source = GetVersion(entry.SourceServerItem, id);
          if (source != null && !source.IsDeleted)
            AddVersion(entry.SourceServerItem, id, date, source.ItemType, true, null);
        }
        var version = AddVersion(entry.ServerItem, id, date, entry.ItemType, false, entry.Content);
        record.Changes.Add(new ChangeRecord(entry.ChangeType, version, entry.SourceServerItem));
        if (entry.ItemType == ItemType.Folder && ServerPath.GetParent(entry.ServerItem) == ServerPath.Root)
        {
          var name = ServerPath.GetTeamProjectName(entry.ServerItem);
          if (!teamProjectIds.ContainsKey(name))
            teamProjectIds.Add(name, Guid.NewGuid());
        }
      }
      changesets.Add(record);
      return id;
    }

    private ItemVersion AddVersion(string serverItem, int changesetId, DateTime date, ItemType itemType, bool isDeleted, byte[] content)
    {
      List<ItemVersion> versions;
      if (!items.TryGetValue(serverItem, out versions))
      {
        versions = new List<ItemVersion>();
        items.Add(serverItem, versions);
      }
      var version = new ItemVersion(serverItem, changesetId, date, itemType, isDeleted, content);
      versions.Add(version);
      return version;
    }
  }

  internal sealed class ItemVersion
  {
    public ItemVersion(string serverItem, int changesetId, DateTime checkinDate, ItemType itemType, bool isDeleted, byte[] content)
    {
      ServerItem = serverItem;
      ChangesetId = changesetId;
      CheckinDate = checkinDate;
      ItemType = itemType;
      IsDeleted = isDeleted;
      Content = content;
    }

    public string ServerItem { get; private set; }

    public int ChangesetId { get; private set; }

    public DateTime CheckinDate { get; private set; }

    public ItemType ItemType { get; private set; }

    public bool IsDeleted { get; private set; }

    public byte[] Content { get; private set; }
  }

  internal sealed class ChangesetRecord
  {
    public ChangesetRecord(int id, string owner, DateTime creationDate, string comment)
    {
      Id = id;
      Owner = owner;
      CreationDate = creationDate;
      Comment = comment;
      Changes = new List<ChangeRecord>();
    }

    public int Id { get; private set; }

    public string Owner { get; private set; }

    public DateTime CreationDate { get; private set; }

    public string Comment { get; private set; }

    public List<ChangeRecord> Changes { get; private set; }
  }

  internal sealed class ChangeRecord
  {
    public ChangeRecord(ChangeType changeType, ItemVersion version, string sourceServerItem)
    {
      ChangeType = changeType;
      Version = version;
      SourceServerItem = sourceServerItem;
    }

    public ChangeType ChangeType { get; private set; }

    public ItemVersion Version { get; private set; }

    public string SourceServerItem { get; private set; }
  }

  internal sealed class CommitEntry
  {
    public CommitEntry(string serverItem, ItemType itemType, ChangeType changeType, byte[] content, string sourceServerItem)
    {
      ServerItem = serverItem;
      ItemType = itemType;
      ChangeType = changeType;
      Content = content;
      SourceServerItem = sourceServerItem;
    }

    public string ServerItem { get; private set; }

    public ItemType ItemType { get; private set; }

    public ChangeType ChangeType { get; private set; }

    public byte[] Content { get; private set; }

    public string SourceServerItem { get; private set; }
  }

  internal sealed class ShelvesetRecord
  {
    public ShelvesetRecord(Shelveset shelveset, PendingChange[] changes)
    {
      Shelveset = shelveset;
      Changes = changes;
    }

    public Shelveset Shelveset { get; private set; }

    public PendingChange[] Changes { get; private set; }
  }

  internal static class ServerPath
  {
    public const string Root = "$/";

    public static bool IsServerPath(string path)
    {
      return path != null && (path == "$" || path.StartsWith("$/", StringComparison.Ordinal) || path.StartsWith("$\\", StringComparison.Ordinal));
    }

    public static string Canonicalize(string path)
    {
      var result = path.Replace('\\', '/');
      while (result.Length > Root.Length && result.EndsWith("/", StringComparison.Ordinal))
        result = result.Substring(0, result.Length - 1);
      return result == "$" ? Root : result;
    }

    public static bool Equals(string x, string y)
    {
      return string.Equals(x, y, StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsUnder(string item, string parent, RecursionType recursion)
    {
      if (Equals(item, parent))
        return true;
      if (recursion == RecursionType.None)
        return false;
      var prefix = parent == Root ? Root : parent + "/";
      if (!item.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
        return false;
      return recursion == RecursionType.Full || item.IndexOf('/', prefix.Length) < 0;
    }

    public static string GetParent(string item)
    {
      if (item == Root)
        return null;
      var index = item.LastIndexOf('/');
      return index <= 1 ? Root : item.Substring(0, index);
    }

    public static string Combine(string parent, string relative)
    {
      if (string.IsNullOrEmpty(relative))
        return parent;
      return (parent == Root ? Root : parent + "/") + relative;
    }

    /// <summary>The name of the team project (first-level folder) that holds <paramref name="item"/>, or null for $/.</summary>
    public static string GetTeamProjectName(string item)
    {
      if (item == Root || item.Length <= Root.Length)
        return null;
      var rest = item.Substring(Root.Length);
      var index = rest.IndexOf('/');
      return index < 0 ? rest : rest.Substring(0, index);
    }
  }

  internal static class LocalPath
  {
    public static readonly StringComparison Comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;

    public static string Canonicalize(string path)
    {
      var full = Path.GetFullPath(path);
      var root = Path.GetPathRoot(full);
      while (full.Length > root.Length && (full.EndsWith("\\", StringComparison.Ordinal) || full.EndsWith("/", StringComparison.Ordinal)))
        full = full.Substring(0, full.Length - 1);
      return full;
    }

    /// <summary>The part of <paramref name="path"/> below <paramref name="folder"/> ('' for the folder itself), or null when outside.</summary>
    public static string GetRelative(string folder, string path)
    {
      if (string.Equals(folder, path, Comparison))
        return string.Empty;
      var prefix = folder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal) ? folder : folder + Path.DirectorySeparatorChar;
      if (!path.StartsWith(prefix, Comparison))
        return null;
      return path.Substring(prefix.Length);
    }
  }
}
