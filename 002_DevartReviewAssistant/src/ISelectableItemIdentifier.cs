/*
 * Identifies an item of a selectable list (ISelectableItem.ListItemId); written from its callers.
 * GuidSelectableItemIdentifier and StringSelectableItemIdentifier implement it and compare by value
 * through IEquatable<ISelectableItemIdentifier>.
 */
namespace Devart.ReviewAssistant
{
	public interface ISelectableItemIdentifier
	{
	}
}
