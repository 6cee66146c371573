using System;
using System.Collections.Generic;

using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.Common;

namespace Devart.ReviewAssistant.Store
{
  /// <summary>
  /// Represents a base items context.
  /// </summary>
  /// <typeparam name="T">Type of model.</typeparam>
  public abstract class ItemsContext<T> : IItemsContext<T>
     where T : ModelBase<T>, IRowInfoItem, IStorageContextHolder, new()
  {

    private List<ItemChange<T>> _pendingChanges = new List<ItemChange<T>>();
    #region Events

    private WeakEvent<ItemChangesEventArgs<T>> _changed;
    /// <summary>
    /// Raised when an item is changed.
    /// </summary>
    public WeakEvent<ItemChangesEventArgs<T>> Changed
    {
      get
      {
        if (_changed == null)
          _changed = new WeakEvent<ItemChangesEventArgs<T>>(this);
        return _changed;
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Gets the collection of items.
    /// </summary>
    public abstract IList<T> Items { get; }


    /// <summary>
    /// Gets the item by the identification number.
    /// </summary>
    /// <param name="id">The identification number.</param>
    /// <returns>The item if found; otherwise null.</returns>
    public abstract T GetItemById(Guid id);

    /// <summary>
    /// Commits an item.
    /// </summary>
    /// <param name="newItem">The item to commit.</param>
    public abstract OperationResult CommitItem(T newItem);


    private int _updating = 0;
    /// <summary>
    /// Signals the context that it will have to batch changes.
    /// </summary>
    /// <remarks>
    /// Batched changes are ignored by <see cref="Changed"/> event. 
    /// Use <see cref="EndUpdate">EndUpdate</see> method to finish changing and fire Changed 
    /// event with the changes.
    /// </remarks>
    public void BeginUpdate()
    {
      _updating++;
    }

    /// <summary>
    /// Signals the context that it will no longer have to batch changes.
    /// </summary>
    /// <remarks>
    /// Use this method after using <see cref="BeginUpdate">BeginUpdate</see> method to 
    /// finish changing and fire Changed event with the changes.
    /// </remarks>
    public void EndUpdate()
    {
      _updating--;
      if (_updating == 0 && _pendingChanges.Count > 0)
      {
        ItemChangesEventArgs<T> e = new ItemChangesEventArgs<T>(_pendingChanges.ToArray());
        _pendingChanges.Clear();
        OnChange(e);
      }
    }

    /// <summary>
    /// Notifies the item collection to changes.
    /// </summary>
    /// <param name="changes">The changes.</param>
    protected void OnChanges(IEnumerable<ItemChange<T>> changes)
    {
      foreach (ItemChange<T> change in changes)
        OnChange(change);
    }

    /// <summary>
    /// Notifies the item collection to changes.
    /// </summary>
    /// <param name="item">The changed item.</param>
    /// <param name="changeType">The type of the change.</param>
    protected void OnChange(T item, ItemChangeType changeType)
    {
      ItemChange<T> change = new ItemChange<T>(item, changeType);
      OnChange(change);
    }

    /// <summary>
    /// Notifies that the item is added.
    /// </summary>
    /// <param name="item">The item.</param>
    protected void OnItemAdded(T item)
    {
      OnChange(item, ItemChangeType.Added);
    }

    /// <summary>
    /// Notifies that the item is changed.
    /// </summary>
    /// <param name="item">The item.</param>
    protected void OnItemChanged(T item)
    {
      OnChange(item, ItemChangeType.Changed);
    }

    /// <summary>
    /// Notifies that the item is removed.
    /// </summary>
    /// <param name="item">The item.</param>
    protected void OnItemRemoved(T item)
    {
      OnChange(item, ItemChangeType.Removed);
    }

    /// <summary>
    /// Notifies the collection to events.
    /// </summary>
    /// <param name="itemChange">The item which has changed.</param>
    protected virtual void OnChange(ItemChange<T> itemChange)
    {
      if (Storage.Instance.IsInUpdate)
        return;

      if (_updating == 0)
      {
        ItemChangesEventArgs<T> e = new ItemChangesEventArgs<T>(new ItemChange<T>[] { itemChange });
        OnChange(e);
      }
      else
        _pendingChanges.Add(itemChange);
    }

    /// <summary>
    /// Notifies the collection to events.
    /// </summary>
    /// <param name="e">The arguments of the item which has changed.</param>
    private void OnChange(ItemChangesEventArgs<T> e)
    {
      if (_changed != null)
        _changed.Invoke(e);
    }
    #endregion
  }
}
