using System;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
  public partial class ItemsChangeContext<TModel>
  {
    /// <summary>
    /// Reverts the local changes of the specified item.
    /// A new item is dropped from the collection (<paramref name="item"/> becomes <c>null</c>);
    /// a modified item is dropped and <paramref name="item"/> becomes the item of the parent context.
    /// </summary>
    /// <param name="item">Item whose changes to revert.</param>
    public void RevertItem(ref TModel item)
    {
      if (item == null) throw new ArgumentNullException();

      BeginUpdate();
      try
      {
        TModel addedItem = _changedList.FindAddedItem(item.Id);
        if (addedItem != null)
        {
          RemoveHandleAddedItemState(AddedItems, addedItem);
          OnItemRemoved(addedItem);
          item = null;
          return;
        }

        TModel modifiedItem = _changedList.FindModifiedItem(item.Id);
        if (modifiedItem != null)
        {
          RemoveHandleAddedItemState(ModifiedItems, modifiedItem);
          item = _parentContext.GetItemById(item.Id);
          if (item != null)
            OnItemChanged(item);
        }
      }
      finally
      {
        EndUpdate();
      }
    }
  }
}
