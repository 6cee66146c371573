/*
 * Wraps window subclassing and message forwarding calls, choosing between the ANSI and Unicode
 * entry points and between pointer-sized and 32-bit forms. The Unicode or ANSI choice follows
 * IsWindowUnicode for the target window. The pointer-sized SetWindowLongPtr forms are used when
 * IntPtr.Size is 8. Each SetWindowLong overload returns the previous value stored at nIndex.
 */
using System;
using System.Security;
using System.Security.Permissions;

namespace Devart.Common
{
  public static class UnsafeNativeHelper
  {
    public static IntPtr SetWindowLong(IntPtr handle, int nIndex, IntPtr dwNewLong)
    {
      // The two-argument-shorter overloads pass false, which skips the window check and always
      // uses the Unicode variants.
      return UnsafeNativeHelper.SetWindowLong(handle, nIndex, dwNewLong, false);
    }

    public static IntPtr SetWindowLong(IntPtr handle, int nIndex, UnsafeNativeMethods.WndProc wndProc)
    {
      return UnsafeNativeHelper.SetWindowLong(handle, nIndex, wndProc, false);
    }

    public static IntPtr SetWindowLong(IntPtr handle, int nIndex, IntPtr dwNewLong, bool checkEncoding)
    {
      // When checkEncoding is false the window is not queried at all, so the Unicode call is made
      // even for an ANSI window.
      if (!checkEncoding || UnsafeNativeMethods.IsWindowUnicode(handle))
      {
        if (IntPtr.Size == 8)
          return UnsafeNativeMethods.SetWindowLongPtrW(handle, nIndex, dwNewLong);
        else
          return new IntPtr(UnsafeNativeMethods.SetWindowLongW(handle, nIndex, (int)dwNewLong));
      }
      else
      {
        if (IntPtr.Size == 8)
          return UnsafeNativeMethods.SetWindowLongPtrA(handle, nIndex, dwNewLong);
        else
          return new IntPtr(UnsafeNativeMethods.SetWindowLongA(handle, nIndex, (int)dwNewLong));
      }
    }

    public static IntPtr SetWindowLong(IntPtr handle, int nIndex, UnsafeNativeMethods.WndProc wndProc, bool checkEncoding)
    {
      if (!checkEncoding || UnsafeNativeMethods.IsWindowUnicode(handle))
      {
        if (IntPtr.Size == 8)
        {
          return UnsafeNativeMethods.SetWindowLongPtrW(handle, nIndex, wndProc);
        }
        else
        {
          return UnsafeNativeMethods.SetWindowLongW(handle, nIndex, wndProc);
        }
      }
      else
      {
        if (IntPtr.Size == 8)
        {
          return UnsafeNativeMethods.SetWindowLongPtrA(handle, nIndex, wndProc);
        }
        else
        {
          return UnsafeNativeMethods.SetWindowLongA(handle, nIndex, wndProc);
        }
      }
    }

    public static int CallWindowProc(IntPtr lpPrevWndProc, IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
    {
      // Forwarding through the variant that matches the window keeps text parameters in the
      // encoding the previous procedure expects.
      if (UnsafeNativeMethods.IsWindowUnicode(hWnd))
        return UnsafeNativeMethods.CallWindowProcW(lpPrevWndProc, hWnd, msg, wParam, lParam);
      else
        return UnsafeNativeMethods.CallWindowProcA(lpPrevWndProc, hWnd, msg, wParam, lParam);
    }

    public static int DefWindowProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
    {
      // Chooses DefWindowProcW or DefWindowProcA the same way as CallWindowProc, so default
      // handling sees messages in the window's encoding.
      if (UnsafeNativeMethods.IsWindowUnicode(hWnd))
        return UnsafeNativeMethods.DefWindowProcW(hWnd, msg, wParam, lParam);
      else
        return UnsafeNativeMethods.DefWindowProcA(hWnd, msg, wParam, lParam);
    }
  }
}
