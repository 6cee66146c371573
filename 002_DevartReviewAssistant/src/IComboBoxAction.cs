/*
 * An action shown as a combo box. It supplies the items to list and holds the selected one; a null
 * selection shows default text instead of an item description.
 */
using System.Collections.Generic;
using Devart.Common.IoC;

namespace Devart.ReviewAssistant
{
	public interface IComboBoxAction : IAction
	{
		/// <summary>
		/// Items for showing in ComboBox.
		/// </summary>
		IEnumerable<IComboBoxItem> Items
		{
			get;
		}

		/// <summary>
		/// Selected item in combo box. If SelectedItem is null then is shown default text (for instance: Filter: Not Applied) else is shown 
		/// description of SelectedItem.
		/// </summary>
		IComboBoxItem SelectedItem
		{
			get; 
			set;
		}
	}
}
