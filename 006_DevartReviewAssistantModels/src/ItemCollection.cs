using System;
using System.Collections;
using System.Collections.Generic;

namespace Devart.ReviewAssistant.Models
{
  /// <summary>
  /// A list that raises Changed when items are added, removed or replaced.
  /// Changes made between BeginUpdate and the matching EndUpdate raise it once.
  /// </summary>
  public class ItemCollection<T> : IList<T>
  {
    private readonly List<T> _items = new List<T>();
    private int _updateCount;
    private bool _isChanged;

    public event EventHandler Changed;

    public int Count
    {
      get { return _items.Count; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    public T this[int index]
    {
      get { return _items[index]; }
      set
      {
        _items[index] = value;
        OnChange();
      }
    }

    public void BeginUpdate()
    {
      _updateCount++;
    }

    public void EndUpdate()
    {
      _updateCount--;
      if (_updateCount == 0 && _isChanged)
      {
        _isChanged = false;
        RaiseChanged();
      }
    }

    public void Add(T item)
    {
      _items.Add(item);
      OnChange();
    }

    public void AddRange(IEnumerable<T> items)
    {
      _items.AddRange(items);
      OnChange();
    }

    public void Insert(int index, T item)
    {
      _items.Insert(index, item);
      OnChange();
    }

    public bool Remove(T item)
    {
      bool removed = _items.Remove(item);
      if (removed)
        OnChange();
      return removed;
    }

    public void RemoveAt(int index)
    {
      _items.RemoveAt(index);
      OnChange();
    }

    public void RemoveRange(int index, int count)
    {
      _items.RemoveRange(index, count);
      OnChange();
    }

    public int RemoveAll(Predicate<T> match)
    {
      int count = _items.RemoveAll(match);
      if (count > 0)
        OnChange();
      return count;
    }

    public void Clear()
    {
      if (_items.Count > 0)
      {
        _items.Clear();
        OnChange();
      }
    }

    public bool Contains(T item)
    {
      return _items.Contains(item);
    }

    public int IndexOf(T item)
    {
      return _items.IndexOf(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
      _items.CopyTo(array, arrayIndex);
    }

    public T Find(Predicate<T> match)
    {
      return _items.Find(match);
    }

    public int FindIndex(Predicate<T> match)
    {
      return _items.FindIndex(match);
    }

    public T[] ToArray()
    {
      return _items.ToArray();
    }

    /// <summary>
    /// Replaces the items with copies of the items of <paramref name="source"/> (items that are models are cloned),
    /// passing each new item to <paramref name="newItemCallback"/> before it is added. A collection assigned to itself
    /// (a model committed to the store as the store's own item) keeps its items.
    /// </summary>
    public void Assign(ItemCollection<T> source, Action<T> newItemCallback)
    {
      if (ReferenceEquals(source, this))
        return;
      BeginUpdate();
      try
      {
        Clear();
        foreach (T item in source)
        {
          T newItem = item is ICloneable ? (T)((ICloneable)item).Clone() : item;
          if (newItemCallback != null)
            newItemCallback(newItem);
          Add(newItem);
        }
      }
      finally
      {
        EndUpdate();
      }
    }

    public IEnumerator<T> GetEnumerator()
    {
      return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    protected virtual void OnChange()
    {
      if (_updateCount > 0)
        _isChanged = true;
      else
        RaiseChanged();
    }

    private void RaiseChanged()
    {
      EventHandler handler = Changed;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }
  }
}
