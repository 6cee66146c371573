using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
  internal static class ItemCollectionExtensions
  {
    /// <summary>
    /// Replaces the items with copies of the items of <paramref name="source"/>.
    /// </summary>
    public static void Assign<T>(this ItemCollection<T> items, ItemCollection<T> source)
    {
      items.Assign(source, null);
    }
  }
}
