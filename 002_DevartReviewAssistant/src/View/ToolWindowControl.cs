/*
 * Written from its callers: the base of the content of a tool window (BoardControl; the tabbed
 * Options window derives from TabbedToolWindowControl).
 */
namespace Devart.ReviewAssistant.View
{
    public class ToolWindowControl : DisposableControl
    {
        public ToolWindowControl()
        {
        }
    }
}
