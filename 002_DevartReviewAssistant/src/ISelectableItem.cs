/*
 * An item that can be picked from a list, exposing its display name and its identifier.
 */
namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Defines shared properties for all items, which support selection from list.
	/// </summary>
	public interface ISelectableItem
	{
		/// <summary>
		/// Item's name.
		/// </summary>
		string ListItemName
		{
			get;
		}

		ISelectableItemIdentifier ListItemId
		{
			get;
		}
	}
}
