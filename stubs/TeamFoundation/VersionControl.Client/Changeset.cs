// Stand-in for the TFS client (Microsoft.TeamFoundation.VersionControl.Client.Changeset, Change,
// MergeSource, Item, ItemSet and ItemSpec), written from the project's callers in
// 009_TeamFoundation. Not Microsoft's code.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using Microsoft.TeamFoundation.WorkItemTracking.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
  public sealed class Changeset
  {
    internal Changeset(ChangesetRecord record, Change[] changes)
    {
      ChangesetId = record.Id;
      Owner = record.Owner;
      CreationDate = record.CreationDate;
      Comment = record.Comment;
      Changes = changes;
      // The stand-in's check-in associates no work items with a changeset.
      WorkItems = new WorkItem[0];
    }

    public int ChangesetId { get; private set; }

    public string Owner { get; private set; }

    public DateTime CreationDate { get; private set; }

    public string Comment { get; private set; }

    public Change[] Changes { get; private set; }

    public WorkItem[] WorkItems { get; private set; }
  }

  public sealed class Change
  {
    internal Change(ChangeRecord record)
    {
      Item = new Item(record.Version);
      ChangeType = record.ChangeType;
      var sources = new List<MergeSource>();
      if (record.SourceServerItem != null)
        sources.Add(new MergeSource(record.SourceServerItem, true));
      MergeSources = new ReadOnlyCollection<MergeSource>(sources);
    }

    public Item Item { get; private set; }

    public ChangeType ChangeType { get; private set; }

    public ReadOnlyCollection<MergeSource> MergeSources { get; private set; }
  }

  public sealed class MergeSource
  {
    internal MergeSource(string serverItem, bool isRename)
    {
      ServerItem = serverItem;
      IsRename = isRename;
    }

    public string ServerItem { get; private set; }

    public bool IsRename { get; private set; }
  }

  public sealed class Item
  {
    private readonly ItemVersion version;

    internal Item(ItemVersion version)
    {
      this.version = version;
    }

    public string ServerItem
    {
      get { return version.ServerItem; }
    }

    public int ChangesetId
    {
      get { return version.ChangesetId; }
    }

    public DateTime CheckinDate
    {
      get { return version.CheckinDate; }
    }

    public ItemType ItemType
    {
      get { return version.ItemType; }
    }

    public void DownloadFile(string localFileName)
    {
      if (version.ItemType != ItemType.File || version.IsDeleted || version.Content == null)
        throw new InvalidOperationException("Item " + version.ServerItem + ";C" + version.ChangesetId + " is not a file with content.");
      File.WriteAllBytes(localFileName, version.Content);
    }
  }

  public sealed class ItemSet
  {
    internal ItemSet(Item[] items)
    {
      Items = items;
    }

    public Item[] Items { get; private set; }
  }

  public sealed class ItemSpec
  {
    public ItemSpec(string item, RecursionType recursionType)
    {
      Item = item;
      RecursionType = recursionType;
    }

    public string Item { get; private set; }

    public RecursionType RecursionType { get; private set; }
  }
}
