using System;

namespace Devart.ReviewAssistant.Models
{
  /// <summary>
  /// A collection of items that are found by their identifier.
  /// </summary>
  public class GuidItemCollection<T> : ItemCollection<T> where T : class, IGuidItem
  {
    public T GetItemById(Guid id)
    {
      return Find(item => item.Id == id);
    }

    public void RemoveItemById(Guid id)
    {
      RemoveAll(item => item.Id == id);
    }
  }
}
