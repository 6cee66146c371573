/*
 * Written from its only caller, LayoutedPanel, which holds the board's toolbar in a property of this
 * type; the toolbar (ToolbarControl.xaml) shows the board's ToolbarViewModel.
 */
namespace Devart.ReviewAssistant.View
{
    public partial class ToolbarControl : DisposableControl
    {
        public ToolbarControl()
        {
            InitializeComponent();
        }
    }
}
