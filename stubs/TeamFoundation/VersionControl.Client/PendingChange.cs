// Stand-in for the TFS client (Microsoft.TeamFoundation.VersionControl.Client.PendingChange),
// written from the project's callers in 009_TeamFoundation. Not Microsoft's code. A pending change
// keeps the content of the server version it was pended on (the base) and, once shelved, the
// content that was shelved.
using System;
using System.IO;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
  public sealed class PendingChange
  {
    internal PendingChange(string serverItem, string localItem, ChangeType changeType, ItemType itemType,
      string sourceServerItem, byte[] baseContent)
    {
      ServerItem = serverItem;
      LocalItem = localItem;
      ChangeType = changeType;
      ItemType = itemType;
      SourceServerItem = sourceServerItem;
      BaseContent = baseContent;
    }

    public string ServerItem { get; internal set; }

    public string LocalItem { get; internal set; }

    public ChangeType ChangeType { get; internal set; }

    public ItemType ItemType { get; private set; }

    internal string SourceServerItem { get; private set; }

    internal byte[] BaseContent { get; private set; }

    internal byte[] ShelvedContent { get; private set; }

    public void DownloadBaseFile(string localFileName)
    {
      if (BaseContent == null)
        throw new InvalidOperationException("The pending change on " + ServerItem + " has no base version.");
      File.WriteAllBytes(localFileName, BaseContent);
    }

    public void DownloadShelvedFile(string localFileName)
    {
      if (ShelvedContent == null)
        throw new InvalidOperationException("The pending change on " + ServerItem + " has no shelved content.");
      File.WriteAllBytes(localFileName, ShelvedContent);
    }

    internal PendingChange CloneShelved(byte[] shelvedContent)
    {
      var result = new PendingChange(ServerItem, LocalItem, ChangeType, ItemType, SourceServerItem, BaseContent);
      result.ShelvedContent = shelvedContent;
      return result;
    }
  }
}
