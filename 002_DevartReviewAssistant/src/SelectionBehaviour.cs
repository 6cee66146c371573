/*
 * Selection behaviours: none, select all, select end, or unselect.
 */
namespace Devart.ReviewAssistant
{
  public enum SelectionBehaviour
  {
    None,
    SelectAll,
    SelectEnd,
    Unselect
  }
}
