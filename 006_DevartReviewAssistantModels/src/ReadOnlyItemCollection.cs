/*
 * Gives a read-only view of an ItemCollection of model items by passing it to the base
 * ReadOnlyCollection.
 */
using Devart.ReviewAssistant.Models;
using Devart.Common;

namespace Devart.ReviewAssistant.Models
{
  public class ReadOnlyItemCollection<TItem> : ReadOnlyCollection<TItem> 
      where TItem : ModelBase<TItem>, new()
  {
    public ReadOnlyItemCollection(ItemCollection<TItem> collection)
      : base(collection)
    {
    }
  }
}
