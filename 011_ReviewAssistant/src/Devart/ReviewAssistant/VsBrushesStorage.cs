/*
 * Supplies the Visual Studio theme resource keys that the add-in's WPF views use for backgrounds,
 * text, command bars, combo boxes and menus, by implementing IVsBrushesStorage over the shell's
 * VsBrushes keys. Every property returns a key object, not a brush, and WPF resource lookup
 * against the host's theme dictionaries turns that key into the brush, so colors follow the active
 * theme. The class holds no state and needs no call order, and each getter returns the same static
 * key every time. Several roles share one shell key, so they always look alike.
 */
using System.Windows;

using Microsoft.VisualStudio.Shell;

using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public class VsBrushesStorage : IVsBrushesStorage
	{
		/// <summary>
		/// Has nothing to initialize, because every property only reads a static VsBrushes key.
		/// </summary>
		public VsBrushesStorage()
		{
		}

		#region Backgrounds

		/// <summary>
		/// Shares PanelGradientLightKey with OptionsPanelBackgroundKey, so the main view and the
		/// options panel get the same background under every theme.
		/// </summary>
		public object MainBackgroundKey
		{
			get { return VsBrushes.PanelGradientLightKey; }
		}

		public object ComboBoxBackgroundKey
		{
			get { return VsBrushes.ComboBoxBackgroundKey; }
		}

		public object BoardBackgroundKey
		{
			get { return VsBrushes.StartPageTabBackgroundKey; }
		}

		public object OptionsPanelBackgroundKey
		{
			get { return VsBrushes.PanelGradientLightKey; }
		}

		/// <summary>
		/// CommandBarGradientKey also backs SubItemsBorderKey and ToolbarBackgroundKey, so these
		/// three roles stay matched; to change one role, remap its own property rather than
		/// expecting the shell key to differ.
		/// </summary>
		public object OptionsBackgroundKey
		{
			get { return VsBrushes.CommandBarGradientKey; }
		}

		public object SubItemsBorderKey
		{
			get { return VsBrushes.CommandBarGradientKey; }
		}

		/// <summary>
		/// Options tab items borrow the New Project dialog's provider brushes for the normal and
		/// hover states and the file tab brushes for the selected state.
		/// </summary>
		public object OptionsTabItemBackgroundKey
		{
			get { return VsBrushes.NewProjectProviderInactiveGradientKey; }
		}

		public object OptionsTabItemForegroundKey
		{
			get { return VsBrushes.NewProjectProviderInactiveForegroundKey; }
		}

		public object OptionsTabItemMouseOverBackgroundKey
		{
			get { return VsBrushes.NewProjectProviderHoverGradientKey; }
		}

		public object OptionsTabItemMouseOverForegroundKey
		{
			get { return VsBrushes.NewProjectProviderHoverForegroundKey; }
		}

		public object OptionsTabItemSelectedBackgroundKey
		{
			get { return VsBrushes.FileTabSelectedGradientKey; }
		}

		public object OptionsTabItemSelectedForegroundKey
		{
			get { return VsBrushes.FileTabSelectedTextKey; }
		}

		/// <summary>
		/// List box hover reuses the same gradient key as tab item hover, so both controls
		/// highlight alike.
		/// </summary>
		public object OptionsListBoxItemMouseOverBackgroundKey
		{
			get { return VsBrushes.NewProjectProviderHoverGradientKey; }
		}

		public object OptionsListBoxItemMouseOverBorderKey
		{
			// The same selected-item border key serves hover here and the selected state in
			// OptionsListBoxItemSelectedBorderKey, so the border stays the same between those
			// states and only the background changes.
			get { return VsBrushes.NewProjectItemSelectedBorderKey; }
		}

		public object OptionsListBoxItemSelectedBackgroundKey
		{
			get { return VsBrushes.NewProjectItemSelectedKey; }
		}

		public object ToolbarBackgroundKey
		{
			get { return VsBrushes.CommandBarGradientKey; }
		}

		#endregion

		public object OptionsListBoxItemSelectedBorderKey
		{
			get { return VsBrushes.NewProjectItemSelectedBorderKey; }
		}

		#region Text

		/// <summary>
		/// Tool window text and selected list item text both map to
		/// StartPageTextHeadingSelectedKey.
		/// </summary>
		public object ToolWindowTextKey
		{
			get { return VsBrushes.StartPageTextHeadingSelectedKey; }
		}

		public object BarTextKey
		{
			get { return VsBrushes.CommandBarTextActiveKey; }
		}

		public object SelectedListItemTextKey
		{
			get { return VsBrushes.StartPageTextHeadingSelectedKey; }
		}

		#endregion Text

		public object ControlLinkTextKey
		{
			get { return VsBrushes.ControlLinkTextKey; }
		}

		#region CommandBar

		/// <summary>
		/// From here on, each property forwards to the VsBrushes key of the same name, so these
		/// roles track the shell's own command bar, combo box and menu colors directly.
		/// </summary>
		public object CommandBarMouseDownBorderKey
		{
			get { return VsBrushes.CommandBarMouseDownBorderKey; }
		}

		public object CommandBarMouseOverBackgroundBeginKey
		{
			get { return VsBrushes.CommandBarMouseOverBackgroundBeginKey; }
		}

		public object CommandBarSelectedBorderKey
		{
			get { return VsBrushes.CommandBarSelectedBorderKey; }
		}

		public object CommandBarSelectedKey
		{
			get { return VsBrushes.CommandBarSelectedKey; }
		}

		public object CommandBarMouseDownBackgroundGradientKey
		{
			get { return VsBrushes.CommandBarMouseDownBackgroundGradientKey; }
		}

		public object CommandBarMouseOverBackgroundGradientKey
		{
			get { return VsBrushes.CommandBarMouseOverBackgroundGradientKey; }
		}

		public object CommandBarToolBarSeparatorKey
		{
			get { return VsBrushes.CommandBarToolBarSeparatorKey; }
		}

		#endregion CommandBar

		#region ComboBox

		public object ComboBoxBorderKey
		{
			get { return VsBrushes.ComboBoxBorderKey; }
		}

		public object ComboBoxMouseDownBorderKey
		{
			get { return VsBrushes.ComboBoxMouseDownBorderKey; }
		}

		public object ComboBoxMouseOverBackgroundGradientKey
		{
			get { return VsBrushes.ComboBoxMouseOverBackgroundGradientKey; }
		}

		public object ComboBoxMouseOverBorderKey
		{
			get { return VsBrushes.ComboBoxMouseOverBorderKey; }
		}

		public object ComboBoxMouseDownBackgroundKey
		{
			get { return VsBrushes.ComboBoxMouseDownBackgroundKey; }
		}

		public object ComboBoxDisabledBackgroundKey
		{
			get { return VsBrushes.ComboBoxDisabledBackgroundKey; }
		}

		public object ComboBoxGlyphKey
		{
			get { return VsBrushes.ComboBoxGlyphKey; }
		}

		public object ComboBoxDisabledBorderKey
		{
			get { return VsBrushes.ComboBoxDisabledBorderKey; }
		}

		#endregion ComboBox

		#region Menu

		/// <summary>
		/// The menu group reuses command bar keys for borders, hover text, the checked-icon
		/// highlight and the menu's background, border and separator.
		/// </summary>
		public object CommandBarBorderKey
		{
			get { return VsBrushes.CommandBarBorderKey; }
		}

		public object CommandBarTextHoverKey
		{
			get { return VsBrushes.CommandBarTextHoverKey; }
		}

		public object CommandBarHoverOverSelectedIconBorderKey
		{
			get { return VsBrushes.CommandBarHoverOverSelectedIconBorderKey; }
		}

		public object CommandBarHoverOverSelectedIconKey
		{
			get { return VsBrushes.CommandBarHoverOverSelectedIconKey; }
		}

		public object CommandBarTextInactiveKey
		{
			get { return VsBrushes.CommandBarTextInactiveKey; }
		}

		public object CommandBarMenuBackgroundGradientKey
		{
			get { return VsBrushes.CommandBarMenuBackgroundGradientKey; }
		}

		public object CommandBarMenuBorderKey
		{
			get { return VsBrushes.CommandBarMenuBorderKey; }
		}

		public object CommandBarMenuSeparatorKey
		{
			get { return VsBrushes.CommandBarMenuSeparatorKey; }
		}

		public object MenuTextKey
		{
			get { return VsBrushes.MenuTextKey; }
		}

		#endregion
	}
}
