/*
 * Typed collection of Repository items that adds nothing beyond ItemCollection.
 */
namespace Devart.ReviewAssistant.Models
{
  public class RepositoryCollection : ItemCollection<Repository>
  {
    public RepositoryCollection()
    {
    }
  }
}
