using System;
using System.Collections;
using System.Collections.Generic;

namespace Devart.ReviewAssistant.Store
{
  /// <summary>
  /// A list of the most recently used items: an added item goes first (an equal item already in the list is moved),
  /// and the list keeps at most the given number of items. Changed is raised when the list changes.
  /// </summary>
  public class MruList<T> : IEnumerable<T>
  {
    private readonly List<T> _items = new List<T>();
    private readonly int _capacity;

    public MruList(int capacity)
    {
      _capacity = capacity;
    }

    public event EventHandler Changed;

    public void Add(T item)
    {
      _items.Remove(item);
      _items.Insert(0, item);
      if (_items.Count > _capacity)
        _items.RemoveRange(_capacity, _items.Count - _capacity);
      OnChanged();
    }

    public void Clear()
    {
      _items.Clear();
      OnChanged();
    }

    public IEnumerator<T> GetEnumerator()
    {
      return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    private void OnChanged()
    {
      EventHandler handler = Changed;
      if (handler != null)
        handler(this, EventArgs.Empty);
    }
  }
}
