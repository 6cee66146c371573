/*
 * Written from its only caller, LayoutedPanel, which holds the board's toolbar in a property of this
 * type; the toolbar shows the board's ToolbarViewModel.
 */
namespace Devart.ReviewAssistant.View
{
    public class ToolbarControl : DisposableControl
    {
        public ToolbarControl()
        {
        }
    }
}
