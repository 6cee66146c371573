/*
 * Win32 declarations that ClipboardService uses (the clipboard viewer window messages).
 */
namespace Devart.ReviewAssistant
{
    internal static class Win32
    {
        internal enum WM
        {
            DRAWCLIPBOARD = 0x0308,
            CHANGECBCHAIN = 0x030D
        }
    }
}
