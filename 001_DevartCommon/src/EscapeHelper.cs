/*
 * Reports whether Escape is held down while this process or a console window is in the foreground.
 */
using System;
using System.Text;

namespace Devart.Common
{
    public static class EscapeHelper
    {
        public static bool IsEscapePressed() {
            // Bit 0x8000 of the async key state is set while the key is down.
            if ((UnsafeNativeMethods.GetAsyncKeyState(NativeMethods.VK_ESCAPE) & 0x8000) != 0) {
                IntPtr ptr = UnsafeNativeMethods.GetForegroundWindow();
                StringBuilder lpClassName = new StringBuilder(256);
                UnsafeNativeMethods.GetClassName(ptr, lpClassName, lpClassName.Capacity);
                uint lpdwProcessId;
                UnsafeNativeMethods.GetWindowThreadProcessId(ptr, out lpdwProcessId);
                uint procId = (uint)System.Diagnostics.Process.GetCurrentProcess().Id;
                // A press counts only when the foreground window belongs to this process or has
                // class name ConsoleWindowClass.
                if ((lpdwProcessId == procId) || (lpClassName.ToString() == "ConsoleWindowClass")) {
                    return true;
                }
            }
            return false;
        }
    }
}
