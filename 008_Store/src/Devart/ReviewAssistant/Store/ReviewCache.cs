/*
 * Keeps a per-user list of reviews in ReviewCache.xml in the user application data folder, each
 * entry holding a closed flag, a timestamp and MD5 hashes of the review's local files. The single
 * instance is created on first use and loaded from the file if the file exists. Update re-reads
 * the file, refreshes or adds the review's entry, and hashes files only for repositories
 * registered through AddResolvedInPolicyRepositories that have a working directory. It then prunes
 * old entries and writes the file back. Find searches the in-memory list, and Flush writes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
  public class ReviewCache : SerializableModel
  {
    private static ReviewCache _instance;
    private readonly List<ReviewCacheItem> _items = new List<ReviewCacheItem>();

    private ReviewCache()
    {
    }

    /// <summary>
    /// Repository ids whose files Update may hash; ids are only ever added, and the set is shared
    /// by all callers.
    /// </summary>
    private static readonly HashSet<Guid> _resolvedInPolicyRepositories = new HashSet<Guid>();

    private static string GetFileName()
    {
      return Path.Combine(ProductPaths.UserAppDataFolder, "ReviewCache.xml");
    }

    /// <summary>
    /// _instance is assigned before loading, so the inner GetInstance call returns the new object
    /// instead of creating another.
    /// </summary>
    private static ReviewCache GetInstance()
    {
      if (_instance == null)
      {
        _instance = new ReviewCache();

        var fileName = GetFileName();
        if (File.Exists(fileName))
          GetInstance().Load(fileName);
      }

      return _instance;
    }

    /// <summary>
    /// Returns the first matching item in list order, or null when match is null or nothing
    /// matches.
    /// </summary>
    public static ReviewCacheItem Find(Predicate<ReviewCacheItem> match)
    {
      if (match != null)
        foreach (var item in GetInstance()._items)
          if (match(item))
            return item;
      return null;
    }

    public static void Flush()
    {
      var fileName = GetFileName();
      Directory.CreateDirectory(Path.GetDirectoryName(fileName));
      GetInstance().Save(fileName);
    }

    /// <summary>
    /// The file is re-read first, and that replaces the in-memory list. An existing entry keeps its
    /// ProjectId and hashes; only IsClosed and Timestamp are refreshed. New hashes are added or
    /// overwritten per path, and hashes for paths no longer in the review remain.
    /// </summary>
    public static void Update(Review review)
    {
      var fileName = GetFileName();
      if (File.Exists(fileName))
        GetInstance().Load(fileName);

      // A set, so a path that appears in several editions is hashed once.
      var allFileNames = new HashSet<string>();
      foreach (var repository in review.Repositories)
        if (_resolvedInPolicyRepositories.Contains(repository.RepositoryId) &&
            !string.IsNullOrEmpty(repository.Repository.WorkingDirectory))
          foreach (var edition in repository.Editions)
            foreach (var fileItem in edition.FileItems)
              allFileNames.Add(PathHelper.GetAbsolutePath(repository.Repository.WorkingDirectory, fileItem.RelativePath));

      int index = GetInstance()._items.FindIndex(ci => ci.ReviewNumericId == review.NumericId);
      ReviewCacheItem item;
      if (index >= 0)
      {
        item = GetInstance()._items[index];
        item.IsClosed = review.Status == ReviewStatus.Closed;
        item.Timestamp = DateTime.Now;
      }
      else
      {
        item = new ReviewCacheItem(review);
        GetInstance()._items.Add(item);
      }

      // With no eligible paths, the entry's existing hashes are left as they are.
      if (allFileNames.Count > 0)
      {
        string[] fileNames = new string[allFileNames.Count];
        allFileNames.CopyTo(fileNames);
        FillFileHashes(item.FileHashValues, fileNames);
      }

      GetInstance().ClearObsoleteItems();

      Directory.CreateDirectory(Path.GetDirectoryName(fileName));
      GetInstance().Save(fileName);
    }

    public static void AddResolvedInPolicyRepositories(IEnumerable<Guid> repositories)
    {
      foreach (var repoId in repositories)
        _resolvedInPolicyRepositories.Add(repoId);
    }

    /// <summary>
    /// One hasher is reused for all files. Missing files, and files that throw
    /// UnauthorizedAccessException, are skipped, and any earlier hash for that path stays in the
    /// dictionary.
    /// </summary>
    public static void FillFileHashes(Dictionary<string, byte[]> fileHashValues, string[] localPaths)
    {
      using (MD5 hasher = MD5.Create())
      {
        foreach (string localPath in localPaths)
        {
          if (File.Exists(localPath))
          {
            try
            {
              using (FileStream stream = File.OpenRead(localPath))
                fileHashValues[localPath] = hasher.ComputeHash(stream);
            }
            catch (UnauthorizedAccessException)
            {
            }
          }
        }
      }
    }

    /// <summary>
    /// Clears the list, then deserializes each child of ReviewCacheItems until its end element.
    /// Returns false, with the list already emptied, when that element is absent.
    /// </summary>
    protected override bool Load(XmlTextReader reader)
    {
      if (reader != null)
      {
        _items.Clear();

        if (reader.ReadToFollowing("ReviewCacheItems"))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(ReviewCacheItem));

          while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
          {
            var item = (ReviewCacheItem)serializer.Deserialize(reader);
            if (item != null)
              _items.Add(item);
          }
          return true;
        }
      }
      return false;
    }

    protected override void Save(XmlTextWriter writer)
    {
      if (writer != null)
      {
        writer.WriteStartDocument();
        writer.WriteStartElement("ReviewCacheItems");

        XmlSerializer serializer = new XmlSerializer(typeof(ReviewCacheItem));
        foreach (var item in _items)
          serializer.Serialize(writer, item);

        writer.WriteEndElement();
        writer.WriteEndDocument();
        writer.Flush();
      }
    }

    /// <summary>
    /// Pruning starts only at 30 or more items, and then removes every item older than 60 days. For
    /// example, with 29 items nothing is removed, however old. The index advances only when nothing
    /// is removed, so no item is skipped after a removal.
    /// </summary>
    private void ClearObsoleteItems()
    {
      if (_items.Count >= 30)
      {
        var curTime = DateTime.Now;
        int i = 0;
        while (i < _items.Count)
          if (_items[i].Timestamp.AddDays(60.0) < curTime)
            _items.RemoveAt(i);
          else
            ++i;
      }
    }
  }

  /// <summary>
  /// FileHashValues is excluded from XML. The adapter property represents it as an array of Item
  /// elements under FileHashValues.
  /// </summary>
  [Serializable]
  public class ReviewCacheItem
  {
    public ReviewCacheItem()
    {
      this.FileHashValues = new Dictionary<string, byte[]>();
      this.FileHashValuesSerializationAdapter = DictionarySerializationAdapter.From(this.FileHashValues);
    }

    /// <summary>
    /// Throws ArgumentNullException for a null review.
    /// </summary>
    public ReviewCacheItem(Review review)
      : this()
    {
      if (review == null)
        throw new ArgumentNullException("review");

      ProjectId = review.ProjectId;
      ReviewNumericId = review.NumericId;
      IsClosed = review.Status == ReviewStatus.Closed;
      Timestamp = DateTime.Now;
    }

    [XmlIgnore]
    public Dictionary<string, byte[]> FileHashValues { get; private set; }

    [XmlArray("FileHashValues"), XmlArrayItem("Item"), EditorBrowsable(EditorBrowsableState.Never)]
    public DictionarySerializationAdapter<string, byte[]> FileHashValuesSerializationAdapter { get; private set; }

    public bool IsClosed { get; set; }
    public Guid ProjectId { get; set; }
    public int ReviewNumericId { get; set; }
    public DateTime Timestamp { get; set; }
  }
}
