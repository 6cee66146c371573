using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.Common;

namespace Devart.ReviewAssistant.Store
{
  /// <summary>
  /// Represents a base synchronizer of items.
  /// </summary>
  public abstract class ItemsSynchronizer<TModel> : ItemsContext<TModel>
    where TModel : ModelBase<TModel>, IRowInfoItem, IStorageContextHolder, new()
  {
    private readonly SyncService _syncService;
    private ReadOnlyItemCollection<TModel> _readOnlyItems;

    internal ItemsSynchronizer(SyncService syncService)
    {
      _syncService = syncService;
      Storage.AddDataChangedHandler(new EventHandler(StorageDataChanged));
    }

    private EventHandler _DataChanged;
    /// <summary>
    /// Occurs when data of sync service changed.
    /// </summary>
    public event EventHandler DataChanged
    {
      add { _DataChanged += WeakEventHandler.MakeWeak(value, delegate(EventHandler e) { _DataChanged -= e; }); }
      remove { _DataChanged -= WeakEventHandler.Unregister(_DataChanged, value); }
    }

    /// <summary>
    /// Gets all the items.
    /// </summary>
    public override IList<TModel> Items
    {
      get { return _readOnlyItems; }
    }

    /// <summary>
    /// Gets the storage object.
    /// </summary>
    protected Storage Storage
    {
      get { return _syncService.GetStorage(); }
    }

    /// <summary>
    /// Returns true if items need to be removed from the collection when the item was removed.
    /// </summary>
    protected virtual bool RemoveFromCollection
    {
      get { return true; }
    }

    /// <summary>
    /// Executes synchronization of a specific item (using descendants) on the server.
    /// </summary>
    /// <param name="reviewAssistantService">The service to send the item to.</param>
    /// <param name="loginInfo">The login information.</param>
    /// <param name="item">The item to send.</param>
    /// <returns>Returns operation result.</returns>
    protected abstract OperationResult SendItemInternal(IReviewAssistantService reviewAssistantService, LoginInfo loginInfo, TModel item);

    /// <summary>
    /// Gets the internal collection of item of a storage for operations with an item of the storage.
    /// </summary>
    /// <returns>The collection of items of the storage.</returns>
    protected abstract GuidItemCollection<TModel> GetItemCollection();

    #region Methods

    /// <summary>
    /// Gets a item by the identification number.
    /// </summary>
    /// <param name="id">The identification number.</param>
    /// <returns>The item.</returns>
    public override TModel GetItemById(Guid id)
    {
      return GetItemCollection().GetItemById(id);
    }

    /// <summary>
    /// Executes a synchronization of an item on the server.
    /// </summary>
    /// <param name="newItem">A new item or a sychronized item.</param>
    /// <returns><see cref="OperationResult"/> object.</returns>
    public sealed override OperationResult CommitItem(TModel newItem)
    {
      if (newItem == null)
        throw new ArgumentNullException("item");

      TModel dest = GetItemById(newItem.Id);
      if (dest != null)
        return UpdateItem(dest, newItem);
      else
        return AddItem(newItem);
    }

    /// <summary>
    /// Executes a synchronization on the server.
    /// </summary>
    /// <param name="newItems">New items.</param>
    /// <returns>An <see cref="OperationResult"/>.</returns>
    public OperationResult CommitNewItems(TModel[] newItems)
    {
      BeginUpdate();
      try
      {
        if (newItems == null || newItems.Length == 0)
          throw new ArgumentException("Items collection is null or empty.");

        if (Storage.IsInUpdate)
          return GetRefreshError();

        List<TModel> items = new List<TModel>(newItems.Length);
        OperationResult opResult;
        TModel existingItem;

        foreach (TModel item in newItems)
        {
          if (!item.IsDeleted)
            items.Add(item);
        }
        if (items.Count != newItems.Length)
        {
          if (items.Count == 0)
            return OperationResult.Ok;
          else
            newItems = items.ToArray();
        }
        opResult = InternalCommitItems(newItems);
        if (opResult.IsOk)
        {
          GuidItemCollection<TModel> itemCollection = GetItemCollection();

          foreach (TModel currNewItem in newItems)
          {
            existingItem = itemCollection.GetItemById(currNewItem.Id);

            currNewItem.RowInfo.Modified = opResult.Timestamp;
            currNewItem.Context = Storage;
            if (existingItem == null)
            {
              currNewItem.RowInfo.Created = opResult.Timestamp;
              itemCollection.Add(currNewItem);
              OnItemAdded(currNewItem);
            }
            else
            {
              currNewItem.RowInfo.Created = existingItem.RowInfo.Created;
              existingItem.Assign(currNewItem);
              OnItemChanged(existingItem);
            }
          }
        }

        return opResult;
      }
      finally { EndUpdate(); }
    }

    /// <summary>
    /// Gets an operation refresh error. 
    /// </summary>
    /// <returns>An <see cref="OperationResult"/>.</returns>
    protected OperationResult GetRefreshError()
    {
      return new OperationResult(OperationResultStatus.ClientError, Error.IsBeingBackuped, DateTime.Now);
    }

    /// <summary>
    ///  Executes a synchronization of specific items (using descendants) on the server.
    /// </summary>
    /// <param name="items">Items which are to commit.</param>
    /// <returns><see cref="OperationResult"/> object.</returns>
    protected virtual OperationResult SendItemsInternal(IReviewAssistantService reviewAssistantService, LoginInfo loginInfo, TModel[] items)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Executes when the data of storage has changed.
    /// </summary>
    /// <param name="sender">The event source.</param>
    /// <param name="e">The event data.</param>
    protected virtual void StorageDataChanged(object sender, EventArgs e)
    {
      foreach (TModel item in GetItemCollection())
        item.Context = Storage;
      _readOnlyItems = new ReadOnlyItemCollection<TModel>(GetItemCollection());
      OnDataChanged();
    }

    /// <summary>
    /// Raises the <see cref="DataChanged"/> event.
    /// </summary>
    private void OnDataChanged()
    {
      if (_DataChanged != null)
        _DataChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Executes a synchronization of a new item on the server.
    /// </summary>
    /// <param name="item">A new item.</param>
    /// <returns>An <see cref="OperationResult"/> object.</returns>
    private OperationResult AddItem(TModel item)
    {
      return CommitNewItems(new TModel[] { item });
    }

    /// <summary>
    /// Executes a synchronization of an item on the server.
    /// </summary>
    /// <param name="dstItem">A target item.</param>
    /// <param name="srcItem">A sychronized item.</param> 
    /// <returns>An <see cref="OperationResult"/> object.</returns>
    private OperationResult UpdateItem(TModel dstItem, TModel srcItem)
    {
      BeginUpdate();
      try
      {
        if (dstItem == null) throw
                                new ArgumentNullException("dstItem");

        if (srcItem == null) throw
                                new ArgumentNullException("srcItem");

        if (dstItem.Id != srcItem.Id)
          throw new InvalidOperationException();

        if (Store.Storage.Instance.IsInUpdate)
          return GetRefreshError();

        OperationResult result = OperationResult.Ok;
        TModel passiveItem = srcItem;

        //A deleted item is sent as a copy of the target item marked as deleted.
        if (srcItem.IsDeleted && dstItem != null)
        {
          passiveItem = new TModel();
          passiveItem.Assign(dstItem);
          passiveItem.IsDeleted = true;
        }
        result = InternalCommitItem(passiveItem);

        if (result.IsOk)
        {
          srcItem.RowInfo.Modified = result.Timestamp;
          dstItem.Assign(srcItem);

          if (srcItem.IsDeleted)
          {
            if (RemoveFromCollection)
              GetItemCollection().Remove(dstItem);
            OnItemRemoved(dstItem);
          }
          else
            OnItemChanged(dstItem);
        }
        return result;

      }
      finally { EndUpdate(); }
    }

    /// <summary>
    /// Executes a synchronization of an item on the server.
    /// </summary>
    /// <param name="item">The item to commit.</param>
    /// <returns>An <see cref="OperationResult"/>.</returns>
    private OperationResult InternalCommitItem(TModel item)
    {
      return
        InternalCommitItems(new TModel[] { item });
    }
    #endregion

    #region Internal methods
    /// <summary>
    /// Executes a synchronization of items on the server.
    /// </summary>
    /// <param name="items">Items to be committed. </param>
    /// <returns>An <see cref="OperationResult"/>.</returns>
    private OperationResult InternalCommitItems(TModel[] items)
    {
      if (_syncService.IsSyncing())
        return GetRefreshError();

      if (items == null)
        throw new ArgumentNullException("items");
      if (items.Length == 0)
        return OperationResult.Ok;

      OperationResult operationResult = new OperationResult(OperationResultStatus.ClientError, DateTimeHelper.Now);

      try
      {
        _syncService.CallService(delegate(IReviewAssistantService reviewAssistantService, LoginInfo loginInfo)
        {
          if (items.Length == 1)
            operationResult = SendItemInternal(reviewAssistantService, loginInfo, items[0]);
          else
            operationResult = SendItemsInternal(reviewAssistantService, loginInfo, items);

          return operationResult;
        });
      }
      catch (Exception ex)
      {
        operationResult = new OperationResult(OperationResultStatus.ClientError, ex.Message);
      }
      return operationResult;
    }
    #endregion

  }
}
