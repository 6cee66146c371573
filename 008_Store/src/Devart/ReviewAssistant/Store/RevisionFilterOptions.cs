/*
 * Keeps one list of author names per repository type for revision filtering and lets it round-trip
 * through XML. The constructor fills a dictionary with a collection for every RepositoryType
 * value. It wires each collection's Changed event to the model's OnChange. The nested adapter
 * wraps that same dictionary, so serialization reads and writes the live collections instead of
 * new ones.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Xml.Serialization;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
  public class RevisionFilterOptions: ModelBase<RevisionFilterOptions>
  {
    public RevisionFilterOptions ()
    {
      myAuthors = new Dictionary<RepositoryType, ItemCollection<string>>();
      // Enum.GetValues lists an aliased value once per name, so the ContainsKey check keeps a
      // repeated value from making Add throw.
      foreach (RepositoryType repositoryType in Enum.GetValues(typeof(RepositoryType)))
      {
        if (myAuthors.ContainsKey(repositoryType))
          continue;
        ItemCollection<string> authors = new ItemCollection<string>();
        authors.Changed += ItemCollectionChanged;
        myAuthors.Add(repositoryType, authors);
      }

      myAuthorsSerializationAdapter = new ItemCollectionsSerializationAdapter<RepositoryType, string>(myAuthors);
    }

    [XmlArray("Authors")]
    [XmlArrayItem("Items")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public ItemCollectionsSerializationAdapter<RepositoryType, string> AuthorsSerializationAdapter
    {
      get { return myAuthorsSerializationAdapter; }
    }

    private readonly Dictionary<RepositoryType, ItemCollection<string>> myAuthors;
    private readonly ItemCollectionsSerializationAdapter<RepositoryType, string> myAuthorsSerializationAdapter;

    /// <summary>
    /// Returns null only for a key the constructor did not add; every declared RepositoryType gets
    /// a collection there.
    /// </summary>
    public ItemCollection<string> GetAuthors(RepositoryType repositoryType)
    {
      ItemCollection<string> authors;
      myAuthors.TryGetValue(repositoryType, out authors);
      return authors;
    }

    /// <summary>
    /// Copies list contents into the existing collections rather than swapping them, so the Changed
    /// handlers wired in the constructor stay attached.
    /// </summary>
    protected override void AssignInternal(RevisionFilterOptions obj)
    {
      foreach (KeyValuePair<RepositoryType, ItemCollection<string>> pair in myAuthors)
        pair.Value.Assign(obj.GetAuthors(pair.Key));
    }

    private void ItemCollectionChanged(object sender, EventArgs e)
    {
      OnChange();
    }

    public class ItemCollectionsSerializationAdapter<TKey, TItem>: DictionarySerializationAdapterBase<TKey, ItemCollection<TItem>>
    {
      private readonly Dictionary<TKey, ItemCollection<TItem>> dictionary;

      public ItemCollectionsSerializationAdapter(Dictionary<TKey, ItemCollection<TItem>> dictionary)
      {
        this.dictionary = dictionary;
      }

      /// <summary>
      /// An entry read back from XML is poured into the matching existing collection; a key with no
      /// collection is silently dropped.
      /// </summary>
      public override void Add(DictionarySerializationAdapterItem<TKey, ItemCollection<TItem>> pair)
      {
        ItemCollection<TItem> items;
        dictionary.TryGetValue(pair.Key, out items);
        if (items != null)
          items.Assign(pair.Value);
      }

      public override IEnumerator<DictionarySerializationAdapterItem<TKey, ItemCollection<TItem>>> GetEnumerator()
      {
        foreach (KeyValuePair<TKey, ItemCollection<TItem>> pair in dictionary)
          yield return new DictionarySerializationAdapterItem<TKey, ItemCollection<TItem>> { Key = pair.Key, Value = pair.Value };
      }
    }
  }
}
