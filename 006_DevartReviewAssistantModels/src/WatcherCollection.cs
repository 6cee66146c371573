/*
 * Collection type for Watcher items, adding no members to ItemCollection.
 */
namespace Devart.ReviewAssistant.Models
{
    public class WatcherCollection : ItemCollection<Watcher>
    {
    }
}
