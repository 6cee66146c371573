/*
 * Acts as a button that opens or closes an attached ContextMenu below itself when clicked, and
 * keeps the highlights of that menu's items in step with keyboard focus. UpdateContextMenu hooks
 * the menu's mouse-move and key events, both on load and whenever DDTBContextMenu is replaced.
 * Each such event walks the menu items and repaints their highlight parts with brushes looked up
 * by ColorScheme keys. The item's template decides which parts are painted: a Rectangle gets fill
 * and stroke; otherwise a Panel gets a background, and its Path and TextBlock get the menu text
 * brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MenuItem = System.Windows.Controls.MenuItem;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// Logic of DropDownSplitButton.
    /// </summary>
    public class DropDownSplitButton : Button
    {
        /// <summary>
        /// One transparent brush shared by all instances, used to clear fills, strokes and border
        /// backgrounds.
        /// </summary>
        private static SolidColorBrush transparent = new SolidColorBrush(Colors.Transparent);
        
        /// <summary>
        /// The checkable menu item whose Tag equals ColorScheme.MatchCaseKey, as found by
        /// UpdateContextMenu; null when the menu has none.
        /// </summary>
        private MenuItem matchCaseMenuItem;

        public static readonly DependencyProperty ButtonContentProperty =
        DependencyProperty.Register("ButtonContent", typeof(object), typeof(DropDownSplitButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty DDTBContextMenuProperty =
        DependencyProperty.Register("DDTBContextMenu", typeof(ContextMenu), typeof(DropDownSplitButton), new UIPropertyMetadata(null, OnContentChanged));

        public static readonly DependencyProperty DefaultCommandProperty =
        DependencyProperty.Register("DefaultCommand", typeof(ICommand), typeof(DropDownSplitButton));

        public static readonly DependencyProperty ButtonTooltipProperty =
        DependencyProperty.Register("ButtonTooltip", typeof(string), typeof(DropDownSplitButton), new FrameworkPropertyMetadata(null));
        /// <summary>
        /// Content of DropDownSplitButton.
        /// </summary>
        public object ButtonContent
        {
            get { return (object)GetValue(ButtonContentProperty); }
            set { SetValue(ButtonContentProperty, value); }
        }
        /// <summary>
        /// Context menu opened when the button is clicked.
        /// </summary>
        public ContextMenu DDTBContextMenu
        {
            get { return (ContextMenu)GetValue(DDTBContextMenuProperty); }
            set { SetValue(DDTBContextMenuProperty, value); }
        }

        private static void OnContentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DropDownSplitButton)
            {
                DropDownSplitButton button = d as DropDownSplitButton;
                ContextMenu oldMenu = e.OldValue as ContextMenu;
                if (oldMenu != null)
                {
                    oldMenu.MouseMove -= button.DDTBContextMenuOnMouseMove;
                    oldMenu.PreviewKeyUp -= button.DDTBContextMenuOnPreviewKeyUp;
                    oldMenu.PreviewKeyDown -= button.DDTBContextMenuOnPreviewKeyUp;
                }
                button.UpdateContextMenu();
            }
        }

        /// <summary>
        /// Command that will be executed when the user clicks on the splitbutton.
        /// </summary>
        public ICommand DefaultCommand
        {
            get { return (ICommand)GetValue(DefaultCommandProperty); }
            set { SetValue(DefaultCommandProperty, value); }
        }
        /// <summary>
        /// ToolTip of the splitbutton.
        /// </summary>
        public string ButtonTooltip
        {
            get { return (string)GetValue(ButtonTooltipProperty); }
            set { SetValue(ButtonTooltipProperty, value); }
        }

        public DropDownSplitButton()
        {
            // Hooks a menu that was assigned before loading; setting the property later reaches
            // the same method through OnContentChanged.
            this.Loaded += (sender, e) => UpdateContextMenu();
        }

        /// <summary>
        /// Handles click event on the main button.
        /// </summary>
        protected override void OnClick()
        {
            if (DDTBContextMenu != null)
            {
                DDTBContextMenu.PlacementTarget = this;
                DDTBContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                // Toggling means a second click while the menu is open closes it.
                DDTBContextMenu.IsOpen = !DDTBContextMenu.IsOpen;
            }
        }

        private void UpdateContextMenu()
        {
            // Removing the handlers first keeps repeated calls on the same menu from attaching
            // them twice.
            UnSubscribeContextMenu();
            if (DDTBContextMenu != null)
            {
                DDTBContextMenu.MouseMove += DDTBContextMenuOnMouseMove;
                DDTBContextMenu.PreviewKeyUp += DDTBContextMenuOnPreviewKeyUp;
                // Key down and key up share one handler, so the highlights are refreshed on every
                // key press and release, such as during arrow-key navigation.
                DDTBContextMenu.PreviewKeyDown += DDTBContextMenuOnPreviewKeyUp;
                foreach (object item in DDTBContextMenu.Items)
                {
                    MenuItem currItem = item as MenuItem;
                    if (currItem != null && currItem.IsCheckable && currItem.Tag is string && (currItem.Tag as string) == ColorScheme.MatchCaseKey)
                    {
                        matchCaseMenuItem = currItem;
                        // Stops at the first match, so only the first such item is kept.
                        return;
                    }
                }
            }
        }

        private void UnSubscribeContextMenu()
        {
            if (DDTBContextMenu != null)
            {
                DDTBContextMenu.MouseMove -= DDTBContextMenuOnMouseMove;
                DDTBContextMenu.PreviewKeyUp -= DDTBContextMenuOnPreviewKeyUp;
                DDTBContextMenu.PreviewKeyDown -= DDTBContextMenuOnPreviewKeyUp;
                if (matchCaseMenuItem != null)
                {
                    matchCaseMenuItem = null;
                }
            }
        }

        private void ResetDDTBContextMenuItemsVisualProperties()
        {
            if (DDTBContextMenu == null)
            {
                return;
            }
            foreach (object item in DDTBContextMenu.Items)
            {
                MenuItem menuItem = item as MenuItem;
                if (menuItem == null)
                {
                    continue;
                }
                // Keyboard focus alone decides the highlight: the focused item gets the mouse-over
                // brushes and all others get transparent ones.
                bool isFocused = menuItem.IsFocused;
                Rectangle highlight = VisualTreeHelperEx.FindDescendantOfType<Rectangle>(menuItem);
                if (highlight == null)
                {
                    // When there is no Rectangle in the item's visual tree, the item's Panel
                    // carries the highlight instead.
                    Panel panel = VisualTreeHelperEx.FindDescendantOfType<Panel>(menuItem);
                    if (panel != null)
                    {
                        panel.Background = isFocused ? FindResource(ColorScheme.CommandBarMouseOverBackgroundGradientKey) as Brush : Brushes.Transparent;
                        Path panelPath = VisualTreeHelperEx.FindDescendantOfType<Path>(panel);
                        if (panelPath != null)
                        {
                            // The path and the text are repainted with the menu text brush
                            // whatever the focus state.
                            panelPath.Fill = FindResource(ColorScheme.MenuTextKey) as Brush;
                        }
                        TextBlock textBlock = VisualTreeHelperEx.FindDescendantOfType<TextBlock>(panel);
                        if (textBlock != null)
                        {
                            textBlock.Foreground = FindResource(ColorScheme.MenuTextKey) as Brush;
                        }
                    }
                }
                else
                {
                    Brush fillBrush = FindResource(ColorScheme.CommandBarMouseOverBackgroundGradientKey) as Brush;
                    Brush strokeBrush = FindResource(ColorScheme.CommandBarMouseDownBorderKey) as Brush;
                    // If a resource is not a Brush, the as cast gives null and that property keeps
                    // its current value.
                    if (fillBrush != null)
                    {
                        highlight.Fill = isFocused ? fillBrush : transparent;
                    }
                    if (strokeBrush != null)
                    {
                        highlight.Stroke = isFocused ? strokeBrush : transparent;
                    }
                }
                Path path = VisualTreeHelperEx.FindDescendantOfType<Path>(menuItem);
                if (path != null)
                {
                    // The Border enclosing the item's Path is always cleared, whatever the focus
                    // state.
                    Border border = VisualTreeHelperEx.FindAncestorOfType<Border>(path);
                    if (border != null)
                    {
                        border.Background = transparent;
                        border.BorderBrush = null;
                    }
                }
            }
        }

        #region EventHandlers
        /// <summary>
        /// Mouse movement over the menu repaints every item, so only the keyboard-focused item
        /// stays highlighted.
        /// </summary>
        private void DDTBContextMenuOnMouseMove(object sender, MouseEventArgs e)
        {
            ResetDDTBContextMenuItemsVisualProperties();
        }

        private void DDTBContextMenuOnPreviewKeyUp(object sender, KeyEventArgs e)
        {
            ResetDDTBContextMenuItemsVisualProperties();
        }
        #endregion
    }
}
