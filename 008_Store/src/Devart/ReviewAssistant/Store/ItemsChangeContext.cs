using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.Common;

namespace Devart.ReviewAssistant.Store
{
  /// <summary>
  /// Represents a items context for creating, modifying and deleting items.
  /// </summary>
  /// <typeparam name="TModel">Type of model.</typeparam>
  public partial class ItemsChangeContext<TModel> : ItemsContext<TModel>
    where TModel : ModelBase<TModel>, IRowInfoItem, IStorageContextHolder, new()
  {

    #region Fields

    /// <summary>
    /// Represents a change context of the <see cref="Storage"/>.
    /// </summary>
    protected readonly StorageChangeContext _storageContext;
    
    /// <summary>
    /// Represents a collection of items for an abstract holder context.
    /// </summary>
    protected readonly ItemsContext<TModel> _parentContext;

    /// <summary>
    /// Represents a ChangedList list of the changed items.
    /// </summary>
    private readonly ChangedList _changedList;
    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemsChangeContext&lt;TModel&gt;"/> class.
    /// </summary>
    /// <param name="context">Represents a change context for the <see cref="Storage"/>.</param>
    /// <param name="parentContext">Represents a collection of items for an abstract holder context.</param>
    public ItemsChangeContext(StorageChangeContext context, IItemsContext<TModel> parentContext)
    {
      if (context == null)
        throw new ArgumentNullException("context");
      if (parentContext == null)
        throw new ArgumentNullException("parentContext");
      if (!(parentContext is ItemsContext<TModel>))
        throw new ArgumentException("parentContext");

      ItemsContext<TModel> _parentContext = parentContext as ItemsContext<TModel>;
      _parentContext.Changed.AddHandler<ItemsChangeContext<TModel>>(this, _parentContext_Changed);
      _storageContext = context;
      this._parentContext = _parentContext;
      _changedList = new ChangedList(this);
    }
    #endregion

    #region Events
    private ParamEventHandler<TModel> _ItemAdding;
    /// <summary>
    /// Occurs when an item adding to collection.
    /// </summary>
    public event ParamEventHandler<TModel> ItemAdding
    {
      add { _ItemAdding = (ParamEventHandler<TModel>)Delegate.Combine(_ItemAdding, WeakParamEventHandler.MakeWeak<TModel>(value, delegate(ParamEventHandler<TModel> e) { _ItemAdding = (ParamEventHandler<TModel>)Delegate.Remove(_ItemAdding, e); })); }
      remove { _ItemAdding = (ParamEventHandler<TModel>)Delegate.Remove(_ItemAdding, WeakParamEventHandler.Unregister<TModel>(_ItemAdding, value)); }
    }
    #endregion

    #region Properties

    /// <summary>
    /// Gets a reference to change context.
    /// </summary>
    public StorageChangeContext StorageContext
    {
      get { return _storageContext; }
    }

    /// <summary>
    /// Gets a number of added items.
    /// </summary>
    public int AddedItemsCount
    {
      get { return AddedItems.Count; }
    }

    /// <summary>
    /// Gets a collection of the items.
    /// </summary>
    public override IList<TModel> Items
    {
      get { return _changedList; }
    }
    /// <summary>
    /// Gets the collection of new items. 
    /// </summary>
    protected List<TModel> AddedItems
    {
      get { return _changedList.addedItems; }
    }

    /// <summary>
    /// Gets a collection of modified items
    /// </summary>
    protected List<TModel> ModifiedItems
    {
      get { return _changedList.modifiedItems; }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Adds a new item to the collection and commits it to the storage.
    /// The created item is kept in local collection until it has been cancelled or committed directly to the parent.
    /// </summary>
    /// <param name="newItem">New item.</param>
    public void AddItem(TModel newItem)
    {
      BeginUpdate();
      try
      {
        OnItemAdding(newItem);
        newItem.Context = _storageContext;
        AddHandleAddedItemState(AddedItems, newItem);
        OnItemAdded(newItem);
      }
      finally
      {
        EndUpdate();
      }
    }

    /// <summary>
    /// Copies the data of the specified item and adds the created item to the collection.
    /// </summary>
    /// <param name="item">Item whose data are used to create a target item.</param>
    public TModel EditItem(TModel item)
    {
      if (item == null) throw new ArgumentNullException();

      BeginUpdate();
      try
      {
        TModel addedItem = _changedList.FindAddedItem(item.Id);
        if (addedItem != null)
          return addedItem;

        TModel modifiedItem = _changedList.FindModifiedItem(item.Id);
        if (modifiedItem != null)
          return modifiedItem;

        modifiedItem = CreateInstance();
        modifiedItem.Context = _storageContext;
        modifiedItem.Assign(item);
        AddHandleAddedItemState(ModifiedItems, modifiedItem);
        return modifiedItem;
      }
      finally
      {
        EndUpdate();
      }
    }

    /// <summary>
    /// Removes the specified item from collection.
    /// For added target items, removes a target item from the collection and make the item available for garbage collection.
    /// For storage items, marks a source item as deleted and creates the appropriate target item in the collection.
    /// </summary>
    /// <param name="item">Item which to remove.</param>
    public OperationResult RemoveItem(TModel item)
    {
      if (item == null) throw new ArgumentNullException();

      BeginUpdate();
      try
      {
        TModel sourceItem = _changedList.FindAddedItem(item.Id);
        if (sourceItem != null)
        {
          RemoveHandleAddedItemState(AddedItems, sourceItem);
          OnItemRemoved(item);
          return OperationResult.Ok;
        }
        else
        {
          item.IsDeleted = true;
          OperationResult result = CommitItem(item);
          if (result.IsError)
            item.IsDeleted = false;
          else
            OnItemRemoved(item);

          return result;
        }
      }
      finally
      {
        EndUpdate();
      }
    }

    /// <summary>
    /// Commits an item to the parent context.
    /// </summary>
    /// <param name="item">Item to commit.</param>
    /// <returns><see cref="OperationResult"/>.</returns>
    public override OperationResult CommitItem(TModel item)
    {
      if (item == null) throw new ArgumentNullException();

      BeginUpdate();
      try
      {
        TModel externalItem = GetItemById(item.Id);

        TModel sourceItem;
        OperationResult result;

        sourceItem = _changedList.FindModifiedItem(item.Id);
        if (sourceItem != null)
        {
          result = _parentContext.CommitItem(item);
          if (result.IsOk)
          {
            RemoveHandleAddedItemState(ModifiedItems, sourceItem);
            if (externalItem != null)
              externalItem.Assign(item);
          }
          return result;
        }

        sourceItem = _changedList.FindAddedItem(item.Id);
        if (sourceItem != null)
        {
          result = OperationResult.Ok;
          if (!item.IsDeleted) result = _parentContext.CommitItem(item);

          if (result.IsOk)
          {
            RemoveHandleAddedItemState(AddedItems, sourceItem);
            OnItemRemoved(sourceItem);
            if (externalItem != null)
              externalItem.Assign(item);
          }
          return result;
        }
        return _parentContext.CommitItem(item);
      }
      finally
      {
        EndUpdate();
      }
    }

    /// <summary>
    /// Commits all the items in the collection to the storage.
    /// </summary>
    public OperationResult CommitAllItems()
    {
      BeginUpdate();
      try
      {
        List<TModel> _items = new List<TModel>(AddedItems);
        _items.AddRange(ModifiedItems);
        foreach (TModel item in _items)
        {
          OperationResult result = CommitItem(item);
          if (result.IsError)
            return result;
        }
        return OperationResult.Ok;
      }
      finally
      {
        EndUpdate();
      }
    }

    /// <summary>
    /// Removes all the items from the current collection. Requires permissions to modify the storage
    /// and to make changes on all the items of the collection.
    /// </summary>
    public void RevertAllItems()
    {
      BeginUpdate();
      try
      {
        List<TModel> _items = new List<TModel>(AddedItems);
        _items.AddRange(ModifiedItems);
        for (int i = 0; i < _items.Count; i++)
        {
          TModel currItem = _items[i];
          RevertItem(ref currItem);
        }
      }
      finally
      {
        EndUpdate();
      }
    }

    /// <summary>
    /// Looks up an item by its identification number.
    /// </summary>
    /// <param name="id">Item identifier.</param>
    /// <returns><see cref="IItem"/> if the item is found; otherwise, <c>null</c>.</returns>
    public override TModel GetItemById(Guid id)
    {
      TModel item = _changedList.FindModifiedItem(id);
      if (item != null)
        return item;
      item = _changedList.FindAddedItem(id);
      if (item != null)
        return item;

      return _parentContext.GetItemById(id);
    }

    /// <summary>
    /// Determines whether the item is new.
    /// </summary>
    /// <param name="id">The identifier of the item.</param>
    /// <returns>True, if the item specified is new; otherwise false.</returns>
    public bool IsItemNew(Guid id)
    {
      return _changedList.FindAddedItem(id) != null;
    }

    /// <summary>
    /// Cancels all new items which match the specified predicate.
    /// </summary>
    /// <param name="predicate">Predicate.</param>
    public OperationResult CancelNewItems(Predicate<TModel> predicate)
    {
      OperationResult result = OperationResult.Ok;
      List<TModel> added = new List<TModel>();
      foreach (TModel item in AddedItems)
      {
        if (predicate(item))
          added.Add(item);
      }
      foreach (TModel item in added)
      {
        result = RemoveItem(item);
        if (result.IsError)
          break;
      }
      return result;
    }
    #endregion

    #region Private Methods

    private TModel CreateInstance()
    {
      return new TModel();
    }

    private void OnItemAdding(TModel item)
    {
      if (_ItemAdding != null)
        _ItemAdding(this, new ParamEventArgs<TModel>(item));
    }

    private void _sourceList_Changes(object sender, EventArgs e)
    {
      TModel item = sender as TModel;
      OnItemChanged(item);
    }

    private void _parentContext_Changed(object sender, ItemChangesEventArgs<TModel> e)
    {
      OnChanges(e.Changes);
    }

    private void AddHandleAddedItemState(List<TModel> list, TModel item)
    {
      if (item == null)
        throw new ArgumentNullException();

      item.Changed.AddHandler<ItemsChangeContext<TModel>>(this, _sourceList_Changes);
      list.Add(item);
    }

    private void RemoveHandleAddedItemState(List<TModel> list, TModel item)
    {
      if (item == null)
        throw new ArgumentNullException();

      item.Changed.RemoveHandler<ItemsChangeContext<TModel>>(this, _sourceList_Changes);
      int index = list.FindIndex(delegate(TModel e) { return e.Id == item.Id; });
      if (index >= 0)
        list.RemoveAt(index);
    }

    #endregion


    #region ChangedList
    /// <summary>
    /// Represents a list which contains the changes made in the storage.
    /// </summary>
    protected class ChangedList : IList<TModel>
    {
      internal readonly List<TModel> addedItems;
      internal readonly List<TModel> modifiedItems;

      private readonly ItemsChangeContext<TModel> _changeContext;

      /// <summary>
      /// Initializes a new instance of the <see cref="ChangedList"/> class.
      /// </summary>
      /// <param name="changeContext">Specifies the change context.</param>
      public ChangedList(ItemsChangeContext<TModel> changeContext)
      {
        _changeContext = changeContext;
        addedItems = new List<TModel>(); ;
        modifiedItems = new List<TModel>(); ;
      }

      /// <summary>
      /// Gets the index by the identification number.
      /// </summary>
      /// <param name="id">The identification number.</param>
      /// <returns>The index if found; otherwise -1.</returns>
      public int GetAddedItemIndex(Guid id)
      {
        return addedItems.FindIndex(delegate(TModel node) { return node.Id == id; });
      }

      /// <summary>
      /// Finds the item by the identification number.
      /// </summary>
      /// <param name="id">The identification number.</param>
      /// <returns>The item if found, Otherwise null.</returns>
      public TModel FindAddedItem(Guid id)
      {
        return addedItems.Find(delegate(TModel node) { return node.Id == id; });
      }

      /// <summary>
      /// Gets the index of the modified item by the identification number.
      /// </summary>
      /// <param name="id">The identification number.</param>
      /// <returns>The index if found; otherwise -1.</returns>
      public int GetModifiedItemIndex(Guid id)
      {
        return modifiedItems.FindIndex(delegate(TModel node) { return node.Id == id; });
      }

      /// <summary>
      /// Finds the item by the identification number.
      /// </summary>
      /// <param name="id">The identification number.</param>
      /// <returns>The item if found, Otherwise null.</returns>
      public TModel FindModifiedItem(Guid id)
      {
        return modifiedItems.Find(delegate(TModel node) { return node.Id == id; });
      }
      #region IList<TModel> Members

      #region indexer
      /// <summary>
      /// Gets the item from by the index position.
      /// </summary>
      /// <param name="index">The index position.</param>
      public TModel this[int index]
      {
        get
        {
          if (index < addedItems.Count)
            return addedItems[index];

          index -= addedItems.Count;
          TModel item = _changeContext._parentContext.Items[index];
          TModel changedItem = FindModifiedItem(item.Id);
          if (changedItem == null)
            changedItem = item;

          return changedItem;
        }
        set
        {
          throw new NotSupportedException();
        }
      }
      #endregion

      #region IndexOf
      public int IndexOf(TModel item)
      {
        if (item == null) return -1;

        int _index = GetAddedItemIndex(item.Id);
        if (_index >= 0) return _index;

        ItemsContext<TModel> parentContext = _changeContext._parentContext;
        TModel node = parentContext.GetItemById(item.Id);

        _index = parentContext.Items.IndexOf(node);
        if (_index < 0)
          return -1;

        return _index + addedItems.Count;
      }
      #endregion

      #region Contains
      public bool Contains(TModel item)
      {
        return (item != null && _changeContext.GetItemById(item.Id) != null);
      }

      #endregion
      #region CopyTo

      public void CopyTo(TModel[] array, int arrayIndex)
      {
        if (array == null)
          throw new ArgumentNullException();
        if (array == null || array.Length - arrayIndex < Count)
          throw new ArgumentOutOfRangeException();

        for (int i = 0; i < Count; i++)
          array[i + arrayIndex] = this[i];
      }
      #endregion

      #region GetEnumerator
      public IEnumerator<TModel> GetEnumerator()
      {
        for (int i = 0; i < Count; i++)
          yield return this[i];
      }
      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
        for (int i = 0; i < Count; i++)
          yield return this[i];
      }
      #endregion
      public void Insert(int index, TModel item)
      {
        throw new NotSupportedException();
      }
      public void RemoveAt(int index)
      {
        throw new NotSupportedException();
      }

      public int Count
      {
        get { return addedItems.Count + _changeContext._parentContext.Items.Count; }
      }
      public bool IsReadOnly
      {
        get { return true; }
      }

      public void Add(TModel item)
      {
        throw new NotSupportedException();
      }

      public void Clear()
      {
        throw new NotSupportedException();
      }
      public bool Remove(TModel item)
      {
        throw new NotSupportedException();
      }
      #endregion
    }
    #endregion

  }
}
