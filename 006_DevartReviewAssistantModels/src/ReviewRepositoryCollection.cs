/*
 * Typed ItemCollection of ReviewRepository items, with no members of its own.
 */
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  public class ReviewRepositoryCollection :  ItemCollection<ReviewRepository>
  {
  }
}
