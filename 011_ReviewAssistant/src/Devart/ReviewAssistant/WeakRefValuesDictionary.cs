/*
 * Dictionary whose values are held by weak references, written from VsDiffExecutor's calls
 * (Add, GetValue, GetAllKeys, Remove). A value that was collected reads as null.
 */
using System;
using System.Collections.Generic;

namespace Devart.ReviewAssistant
{
  internal sealed class WeakRefValuesDictionary<TKey, TValue> where TValue : class
  {
    private readonly Dictionary<TKey, WeakReference> _items = new Dictionary<TKey, WeakReference>();

    public void Add(TKey key, TValue value)
    {
      _items[key] = new WeakReference(value);
    }

    public TValue GetValue(TKey key)
    {
      WeakReference reference;
      return _items.TryGetValue(key, out reference) ? reference.Target as TValue : null;
    }

    public IList<TKey> GetAllKeys()
    {
      return new List<TKey>(_items.Keys);
    }

    public bool Remove(TKey key)
    {
      return _items.Remove(key);
    }
  }
}
