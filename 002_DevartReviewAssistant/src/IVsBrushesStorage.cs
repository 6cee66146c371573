/*
 * Exposes, as read-only values typed as object, the keys for the themed colours and brushes used
 * across the add-in's views. Members are grouped by area, such as main and board backgrounds,
 * options tabs and list items, toolbars and command bars, combo boxes, menus and text. Each name
 * pairs an area with a state and a part. States include mouse over, mouse down, selected, disabled
 * and inactive. Parts include background, border, foreground, glyph and separator.
 */
namespace Devart.ReviewAssistant
{
	public interface IVsBrushesStorage
	{
		object MainBackgroundKey
		{
			get;
		}

		object ComboBoxBackgroundKey
		{
			get;
		}

		object BoardBackgroundKey
		{
			get;
		}

		object OptionsPanelBackgroundKey
		{
			get;
		}

		object OptionsBackgroundKey
		{
			get;
		}

		object SubItemsBorderKey
		{
			get;
		}

		/// <summary>
		/// The options tab item has background and foreground keys for normal, mouse over and
		/// selected states, six keys in all.
		/// </summary>
		object OptionsTabItemBackgroundKey
		{
			get;
		}

		object OptionsTabItemForegroundKey
		{
			get;
		}

		object OptionsTabItemMouseOverBackgroundKey
		{
			get;
		}

		object OptionsTabItemMouseOverForegroundKey
		{
			get;
		}

		object OptionsTabItemSelectedBackgroundKey
		{
			get;
		}

		object OptionsTabItemSelectedForegroundKey
		{
			get;
		}

		object OptionsListBoxItemMouseOverBackgroundKey
		{
			get;
		}

		object OptionsListBoxItemMouseOverBorderKey
		{
			get;
		}

		object OptionsListBoxItemSelectedBackgroundKey
		{
			get;
		}

		object ToolbarBackgroundKey
		{
			get;
		}

		object OptionsListBoxItemSelectedBorderKey
		{
			get;
		}

		object ToolWindowTextKey
		{
			get;
		}

		object BarTextKey
		{
			get;
		}

		object SelectedListItemTextKey
		{
			get;
		}

		object ControlLinkTextKey
		{
			get;
		}

		object CommandBarMouseDownBorderKey
		{
			get;
		}

		object CommandBarMouseOverBackgroundBeginKey
		{
			get;
		}

		object CommandBarSelectedBorderKey
		{
			get;
		}

		object CommandBarSelectedKey
		{
			get;
		}

		object CommandBarMouseDownBackgroundGradientKey
		{
			get;
		}

		object CommandBarMouseOverBackgroundGradientKey
		{
			get;
		}

		object CommandBarToolBarSeparatorKey
		{
			get;
		}

		/// <summary>
		/// Combo box keys cover border and background for normal, mouse over, mouse down and
		/// disabled states, plus one for the drop-down glyph.
		/// </summary>
		object ComboBoxBorderKey
		{
			get;
		}

		object ComboBoxMouseDownBorderKey
		{
			get;
		}

		object ComboBoxMouseOverBackgroundGradientKey
		{
			get;
		}

		object ComboBoxMouseOverBorderKey
		{
			get;
		}

		object ComboBoxMouseDownBackgroundKey
		{
			get;
		}

		object ComboBoxDisabledBackgroundKey
		{
			get;
		}

		object ComboBoxGlyphKey
		{
			get;
		}

		object ComboBoxDisabledBorderKey
		{
			get;
		}

		object CommandBarBorderKey
		{
			get;
		}

		object CommandBarTextHoverKey
		{
			get;
		}

		object CommandBarHoverOverSelectedIconBorderKey
		{
			get;
		}

		object CommandBarHoverOverSelectedIconKey
		{
			get;
		}

		object CommandBarTextInactiveKey
		{
			get;
		}

		object CommandBarMenuBackgroundGradientKey
		{
			get;
		}

		object CommandBarMenuBorderKey
		{
			get;
		}

		object CommandBarMenuSeparatorKey
		{
			get;
		}

		object MenuTextKey
		{
			get;
		}
	}
}
