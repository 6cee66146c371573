/*
 * Lets a Dictionary be written and read as a flat list of Key/Value items. It wraps the dictionary
 * in an enumerable type with an Add method, which is the shape list-style serializers such as
 * XmlSerializer accept. The static From builds an adapter over a live dictionary. Enumeration
 * yields fresh items copied from it, optionally skipping pairs that a filter rejects. Add writes
 * each incoming item straight back into the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;


namespace Devart.ReviewAssistant.Store
{
	public static class DictionarySerializationAdapter
	{
		public static DictionarySerializationAdapter<TKey, TValue> From<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
		{
			return From(dictionary, null);
		}
		public static DictionarySerializationAdapter<TKey, TValue> From<TKey, TValue>(Dictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> filter)
		{
			return new DictionarySerializationAdapter<TKey, TValue>(dictionary, filter);
		}

	}

	public class DictionarySerializationAdapter<TKey, TValue> : DictionarySerializationAdapterBase<TKey, TValue>
	{
		private readonly Dictionary<TKey, TValue> dictionary;
		private readonly Func<KeyValuePair<TKey, TValue>, bool> filter;

		public DictionarySerializationAdapter(Dictionary<TKey, TValue> dictionary, Func<KeyValuePair<TKey, TValue>, bool> filter)
		{
			this.dictionary = dictionary;
			this.filter = filter;
		}

		/// <summary>
		/// Returns a new list snapshot of every pair and ignores the filter; later dictionary
		/// changes do not show in it.
		/// </summary>
		public IList<KeyValuePair<TKey, TValue>> GetAllItems()
		{
			return new List<KeyValuePair<TKey, TValue>>(dictionary);
		}

		public override void Add(DictionarySerializationAdapterItem<TKey, TValue> pair)
		{
			// Dictionary.Add throws on a key already present, so reading input with a repeated key
			// fails.
			dictionary.Add(pair.Key, pair.Value);
		}

		public void Remove(TKey key)
		{
			dictionary.Remove(key);
		}

		public override IEnumerator<DictionarySerializationAdapterItem<TKey, TValue>> GetEnumerator()
		{
			foreach (var item in dictionary)
			{
				// A null filter keeps every pair; otherwise only pairs for which it returns true
				// are yielded.
				if (filter != null && !filter(item))
					continue;
				yield return new DictionarySerializationAdapterItem<TKey, TValue>() { Key = item.Key, Value = item.Value };
			}
		}
	}


	public abstract class DictionarySerializationAdapterBase<TKey, TValue> : IEnumerable<DictionarySerializationAdapterItem<TKey, TValue>>
	{
		#region IEnumerable implementation
		[EditorBrowsable(EditorBrowsableState.Never)]
		public abstract void Add(DictionarySerializationAdapterItem<TKey, TValue> pair);
		public abstract IEnumerator<DictionarySerializationAdapterItem<TKey, TValue>> GetEnumerator();

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((System.Collections.Generic.IEnumerable<DictionarySerializationAdapterItem<TKey,TValue>>)this).GetEnumerator();
		}
		#endregion
	}

	public class DictionarySerializationAdapterItem<TKey, TValue>
	{
		public DictionarySerializationAdapterItem()
		{
		}

		public TKey Key { get; set; }

		public TValue Value { get; set; }
	}

}
