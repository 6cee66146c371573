/*
 * A combo box item exposes only the description text shown for it.
 */
namespace Devart.ReviewAssistant
{
	public interface IComboBoxItem
	{
		/// <summary>
		/// The description of item. For instance: condition by state, condition by author and so on...
		/// </summary>
		string Description
		{
			get;
		}
	}
}
