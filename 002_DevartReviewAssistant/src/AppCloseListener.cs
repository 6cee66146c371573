/*
 * Lets the application cancel the closing of its main window. InitializeListener installs a
 * WH_CALLWNDPROC hook for the current thread. On the first WM_SHOWWINDOW or WM_ACTIVATEAPP after
 * the process has a main window, the hook replaces that window's procedure with OurWndProc and
 * removes itself. OurWndProc raises MainWindowClose on WM_CLOSE and drops the message if a handler
 * cancels; every other message goes to the saved original procedure.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Devart.Common;

namespace Devart.ReviewAssistant
{
	public static class AppCloseListener
	{
		/// <summary>
		/// Delegates passed to native code are held in static fields so the garbage collector keeps
		/// them alive while Windows may still call them.
		/// </summary>
		static UnsafeNativeMethods.WndProc appWndProc;
		static IntPtr originalWndProc;
		static IntPtr hookHandle = IntPtr.Zero;

		static UnsafeNativeMethods.Hook hook;
		/// <summary>
		/// Stops the hook from being entered again while it is already handling a message.
		/// </summary>
		static bool inCallback = false;

		public static event CancelEventHandler MainWindowClose;

		public static IntPtr MainWindowHandle
		{
			get
			{
				var proc = Process.GetCurrentProcess();
				return proc != null ? proc.MainWindowHandle : IntPtr.Zero;
			}
		}

		public static void ActivateMainWindow()
		{
			IntPtr handle = Process.GetCurrentProcess().MainWindowHandle;
			if (handle != IntPtr.Zero)
			{
				NativeMethods.WINDOWINFO info = new NativeMethods.WINDOWINFO();
				UnsafeNativeMethods.GetWindowInfo(handle, ref info);
				const uint WS_MINIMIZE = 0x20000000;
				const int SW_RESTORE = 9;
				const int SW_SHOW = 5;
				// A minimized window is restored, otherwise it is just shown, before it is brought
				// to the foreground.
				if ((info.dwStyle & WS_MINIMIZE) != 0)
					UnsafeNativeMethods.ShowWindow(handle, SW_RESTORE);
				else
					UnsafeNativeMethods.ShowWindow(handle, SW_SHOW);

				UnsafeNativeMethods.SetForegroundWindow(handle);
			}
		}

		public static void InitializeListener()
		{
			hook = OurHook;
			const int WH_CALLWNDPROC = 4;
			hookHandle = UnsafeNativeMethods.SetWindowsHookEx(WH_CALLWNDPROC, hook, 0, UnsafeNativeMethods.GetCurrentThreadId());
		}

		private static int OurHook(int nCode, IntPtr wParam, IntPtr lParam)
		{
			try
			{
				// Only HC_ACTION (0) is examined; every call is still passed on to the next hook
				// below.
				if (nCode == 0 && !inCallback)
				{
					if (lParam != IntPtr.Zero)
					{
						try
						{
							inCallback = true;

							var msg = ((NativeMethods.CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.CWPSTRUCT))).message;
							const int WM_SHOWWINDOW = 24;
							const int WM_ACTIVATEAPP = 28;
							if (msg == WM_SHOWWINDOW || msg == WM_ACTIVATEAPP)
							{
								if (Process.GetCurrentProcess().MainWindowHandle != IntPtr.Zero)
								{
									appWndProc = OurWndProc;
									originalWndProc = SetWndProc(Process.GetCurrentProcess().MainWindowHandle, appWndProc);
									UnsafeNativeMethods.UnhookWindowsHookEx(hookHandle);
									hookHandle = IntPtr.Zero;
								}
							}
						}
						finally
						{
							inCallback = false;
						}
					}
				}
			}
			catch (Exception e)
			{
				Tracer.WriteException(e);
			}
			return UnsafeNativeMethods.CallNextHookEx(hookHandle, nCode, wParam, lParam);
		}

		private static IntPtr SetWndProc(IntPtr hWnd, UnsafeNativeMethods.WndProc procFunc)
		{
			bool unicode = UnsafeNativeMethods.IsWindowUnicode(hWnd);
			// The W or A setter is chosen to match the window's character set. The Ptr variants
			// are needed on 64-bit, where the window procedure is a pointer-sized value. Returns
			// the previous procedure.
			if (unicode)
			{
				if (IntPtr.Size == 8)
					return UnsafeNativeMethods.SetWindowLongPtrW(hWnd, UnsafeNativeMethods.GWL_WNDPROC, procFunc);
				else
					return UnsafeNativeMethods.SetWindowLongW(hWnd, UnsafeNativeMethods.GWL_WNDPROC, procFunc);
			}
			else
			{
				if (IntPtr.Size == 8)
					return UnsafeNativeMethods.SetWindowLongPtrA(hWnd, UnsafeNativeMethods.GWL_WNDPROC, procFunc);
				else
					return UnsafeNativeMethods.SetWindowLongA(hWnd, UnsafeNativeMethods.GWL_WNDPROC, procFunc);
			}
		}

		private static void ResetWndProc(IntPtr hWnd, IntPtr procFunc)
		{
			bool unicode = UnsafeNativeMethods.IsWindowUnicode(hWnd);
			if (unicode)
			{
				if (IntPtr.Size == 8)
					UnsafeNativeMethods.SetWindowLongPtrW(hWnd, UnsafeNativeMethods.GWL_WNDPROC, procFunc);
				else
					UnsafeNativeMethods.SetWindowLongW(hWnd, UnsafeNativeMethods.GWL_WNDPROC, (int)procFunc);
			}
			else
			{
				if (IntPtr.Size == 8)
					UnsafeNativeMethods.SetWindowLongPtrA(hWnd, UnsafeNativeMethods.GWL_WNDPROC, procFunc);
				else
					UnsafeNativeMethods.SetWindowLongA(hWnd, UnsafeNativeMethods.GWL_WNDPROC, (int)procFunc);
			}
		}

		private static int OurWndProc(IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam)
		{
			int result = 0;
			try
			{
				const int WM_CLOSE = 0x0010;
				if (uMsg == WM_CLOSE && MainWindowClose != null)
				{
					CancelEventArgs evt = new CancelEventArgs();
					MainWindowClose(null, evt);

					// Returning 0 without calling the original procedure drops WM_CLOSE, so the
					// window stays open.
					if (evt.Cancel)
						return 0;
				}

				result = UnsafeNativeMethods.CallWindowProc(originalWndProc, hWnd, uMsg, wParam, lParam);
			}
			catch (Exception e)
			{
				Tracer.WriteException(e);
			}
			return result;
		}
	}
}
