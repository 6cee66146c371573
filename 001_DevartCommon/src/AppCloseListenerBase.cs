/*
 * Watches the process main window and turns its activation, close and destroy messages into .NET
 * events. InitializeListener hooks window-procedure calls on the calling thread. When a hooked
 * message finds the main window with the needed style bit and no QuickStartWindow open, the hook
 * swaps the window's procedure for WndProc and unhooks itself. WndProc raises the events, forwards
 * each message to the saved previous procedure, and on destroy restores that procedure, moving to
 * a new main window if the process has one. Both callbacks share the private fields, so
 * InitializeListener must run first, on the thread that owns the main window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;

namespace Devart.Common
{
    public abstract class AppCloseListenerBase
    {
        /// <summary>
        /// Delegate wrapping WndProc that is installed on the main window. It is kept in a field so
        /// it stays reachable while native code calls through it, and it is reused when moving to a
        /// new main window.
        /// </summary>
        private UnsafeNativeMethods.WndProc prevWndProc;
        /// <summary>
        /// Procedure pointer returned when WndProc was installed. WndProc forwards every message to
        /// it and writes it back on destroy.
        /// </summary>
        private IntPtr prevWndProcPtr;
        /// <summary>
        /// Hook handle from SetWindowsHookEx, set back to zero once the hook unhooks itself after
        /// subclassing.
        /// </summary>
        private IntPtr hhook;
        /// <summary>
        /// Hook delegate held in a field so it is not collected while the hook is installed.
        /// </summary>
        private UnsafeNativeMethods.Hook hookProcedure;
        /// <summary>
        /// True while the hook body runs, so a nested hook call on the same thread goes straight to
        /// CallNextHookEx.
        /// </summary>
        private bool inHook;
        /// <summary>
        /// Set only in WndProc, when the main window is destroyed and the process reports no other
        /// main window.
        /// </summary>
        private bool isMWDestroyed;

        protected AppCloseListenerBase()
        {
        }

        /// <summary>
        /// Handler lists behind the three events. WndProc reads them directly and raises each with
        /// a null sender.
        /// </summary>
        private CancelEventHandler mwClose;
        private EventHandler mwDestroy;
        private EventHandler mwActivating;

        /// <summary>
        /// Raised on each close request. Setting Cancel in a handler keeps the message from the
        /// original window procedure.
        /// </summary>
        public event CancelEventHandler MainWindowClose {
            // Lock-free add: Combine builds a new list from the snapshot, and CompareExchange
            // stores it only if the field still holds that snapshot. If another thread changed it
            // meanwhile, the exchange returns the newer list and the loop retries on it.
            add {
                CancelEventHandler prevHandler;
                CancelEventHandler curHandler = this.mwClose;
                do {
                    prevHandler = curHandler;
                    CancelEventHandler newHandler = (CancelEventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = Interlocked.CompareExchange<CancelEventHandler>(ref this.mwClose, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            // Same retry loop as add, using Delegate.Remove.
            remove {
                CancelEventHandler prevHandler;
                CancelEventHandler curHandler = this.mwClose;
                do {
                    prevHandler = curHandler;
                    CancelEventHandler newHandler = (CancelEventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = Interlocked.CompareExchange<CancelEventHandler>(ref this.mwClose, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Raised once, when the main window is destroyed with no replacement. After that, close
        /// and destroy handlers are cleared.
        /// </summary>
        public event EventHandler MainWindowDestroy {
            add {
                EventHandler prevHandler;
                EventHandler curHandler = this.mwDestroy;
                do {
                    prevHandler = curHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = Interlocked.CompareExchange<EventHandler>(ref this.mwDestroy, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove {
                EventHandler prevHandler;
                EventHandler curHandler = this.mwDestroy;
                do {
                    prevHandler = curHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = Interlocked.CompareExchange<EventHandler>(ref this.mwDestroy, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        /// <summary>
        /// Raised for every activation message the main window gets; wParam is not checked, so
        /// deactivation raises it as well.
        /// </summary>
        public event EventHandler MainWindowActivating {
            add {
                EventHandler prevHandler;
                EventHandler curHandler = this.mwActivating;
                do {
                    prevHandler = curHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(prevHandler, value);
                    curHandler = Interlocked.CompareExchange<EventHandler>(ref this.mwActivating, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
            remove {
                EventHandler prevHandler;
                EventHandler curHandler = this.mwActivating;
                do {
                    prevHandler = curHandler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(prevHandler, value);
                    curHandler = Interlocked.CompareExchange<EventHandler>(ref this.mwActivating, newHandler, prevHandler);
                } while (curHandler != prevHandler);
            }
        }

        public bool IsMainWindowDestroyed {
            get { return ((this.isMWDestroyed)); }
        }

        /// <summary>
        /// Asks the overridable GetMainWindowHandle on each read, so the value follows the
        /// process's current main window.
        /// </summary>
        public IntPtr MainWindowHandle {
            get { return this.GetMainWindowHandle(Process.GetCurrentProcess()); }
        }

        public bool HasMainWindow {
            get { return (this.MainWindowHandle != IntPtr.Zero); }
        }

        /// <summary>
        /// Looks through the WPF application's open windows for one whose runtime type name is
        /// exactly QuickStartWindow. Returns false when there is no Application.
        /// </summary>
        public bool FindQuickStartWindow() {
            if (Application.Current != null) {
                foreach (Window window in Application.Current.Windows) {
                    if (window.GetType().Name == "QuickStartWindow") {
                        return true;
                    }
                }
            }
            return false;
        }

        public void InitializeListener() {
            // Hook body: for a message sent to a window on this thread it may subclass the main
            // window once. It then always passes the call along the hook chain.
            this.hookProcedure = delegate(Int32 code, IntPtr wParam, IntPtr lParam) {
                try {
                    // Only code 0 is acted on; other codes go straight to CallNextHookEx.
                    if (code == 0) {
                        if (!this.inHook && lParam != IntPtr.Zero) {
                            try {
                                this.inHook = true;
                                // lParam points to the structure describing the sent message,
                                // which is copied into managed memory to read its message number.
                                NativeMethods.CWPSTRUCT msg = (NativeMethods.CWPSTRUCT)Marshal.PtrToStructure(lParam, typeof(NativeMethods.CWPSTRUCT));
                                if (msg.message == 0x18 || msg.message == 0x1C) {
                                    // Reads the main window from Process directly, not through the
                                    // overridable GetMainWindowHandle.
                                    IntPtr splMainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
                                    if (splMainWindowHandle != IntPtr.Zero) {
                                        NativeMethods.WINDOWINFO info = new NativeMethods.WINDOWINFO();
                                        info = new NativeMethods.WINDOWINFO();
                                        UnsafeNativeMethods.GetWindowInfo(splMainWindowHandle, ref info);

                                        // Subclasses only when the style bit is set and no
                                        // QuickStartWindow is open. Otherwise the hook stays and
                                        // tries again on a later matching message.
                                        if ((info.dwStyle & 0x10000) != 0 && !this.FindQuickStartWindow()) {
                                            this.prevWndProc = new UnsafeNativeMethods.WndProc(this.WndProc);
                                            // Install WndProc and keep the returned previous
                                            // procedure for forwarding.
                                            this.prevWndProcPtr = UnsafeNativeHelper.SetWindowLong(splMainWindowHandle, NativeMethods.GWL_WNDPROC, this.prevWndProc, true);
                                            // Unhooking here makes the subclassing happen once;
                                            // hhook is then zero for the CallNextHookEx below.
                                            UnsafeNativeMethods.UnhookWindowsHookEx(this.hhook);
                                            this.hhook = IntPtr.Zero;
                                        }
                                    }
                                }
                            }
                            finally {
                                this.inHook = false;
                            }
                        }
                    }
                }
                catch (Exception e) {
                    // Errors are logged, never thrown back into the native hook chain.
                    Tracer.WriteError(e);
                }
                return UnsafeNativeMethods.CallNextHookEx(this.hhook, code, wParam, lParam);
            };

            try {
            // Thread-specific hook: only messages sent to windows of the calling thread reach the
            // hook body.
            this.hhook = UnsafeNativeMethods.SetWindowsHookEx(
                NativeMethods.WH_CALLWNDPROC,
                this.hookProcedure,
                0,
                UnsafeNativeMethods.GetCurrentThreadId());
            }
            catch (TypeLoadException) {
                // No kernel32/user32 hooks (Mono: EntryPointNotFoundException): the main window is not watched.
            }
        }

        /// <summary>
        /// True only for a non-null process whose main window handle is nonzero and lacks
        /// WS_DISABLED. Any exception, including from the native calls, yields false.
        /// </summary>
        public bool IsMainWindowAlive(Process process) {
            try {
                if (process != null) {
                    IntPtr wnd = this.GetMainWindowHandle(process);
                    if (wnd != IntPtr.Zero && (UnsafeNativeMethods.GetWindowLong(wnd, NativeMethods.GWL_STYLE) & NativeMethods.WS_DISABLED) != NativeMethods.WS_DISABLED) {
                        return true;
                    }
                }
            }
            catch {
            }
            return false;
        }


        /// <summary>
        /// Override point used by MainWindowHandle and IsMainWindowAlive.
        /// </summary>
        protected virtual IntPtr GetMainWindowHandle(Process process) {
            return process.MainWindowHandle;
        }

        /// <summary>
        /// Subclass procedure on the main window. It raises the matching event, then forwards the
        /// message to prevWndProcPtr and returns that result, except when a close is cancelled.
        /// Exceptions are logged and 0 is returned.
        /// </summary>
        private int WndProc(IntPtr hWND, int message, IntPtr wParam, IntPtr lParam) {
            int result = 0;
            IntPtr newMainWindow = IntPtr.Zero;
            try {
                switch (message) {
                    case 0x0006: // WM_ACTIVATE
                        if (this.mwActivating != null) {
                            this.mwActivating(null, EventArgs.Empty);
                        }
                        break;
                    case NativeMethods.WM_CLOSE:
                        if (this.mwClose != null)
                        {
                            CancelEventArgs @event = new CancelEventArgs();
                            this.mwClose(null, @event);
                            // Returning here skips CallWindowProc, so the previous procedure never
                            // receives the cancelled close.
                            if (@event.Cancel) {
                                return 0;
                            }
                        }
                        break;
                    case NativeMethods.WM_DESTROY:
                        // Put the previous procedure back first, so this window stops routing
                        // through WndProc before it is gone.
                        UnsafeNativeHelper.SetWindowLong(hWND, NativeMethods.GWL_WNDPROC, this.prevWndProcPtr, true);
                        // Re-read the main window. If it is still hWND, neither branch runs, so
                        // after this destroy no window is subclassed.
                        IntPtr newMainWindowHandle = this.MainWindowHandle;
                        if (newMainWindowHandle == IntPtr.Zero) {
                            // No main window left: mark destroyed, raise the destroy event, then
                            // drop close and destroy handlers. Activating handlers are kept.
                            this.isMWDestroyed = true;
                            if (this.mwDestroy != null) {
                                this.mwDestroy(null, EventArgs.Empty);
                            }
                            this.mwClose = null;
                            this.mwDestroy = null;
                        }
                        else if (newMainWindowHandle != hWND) {
                            // Another window has become main. Subclass it only after the forward
                            // below, which must still use this window's saved procedure before
                            // prevWndProcPtr is overwritten.
                            newMainWindow = newMainWindowHandle;
                        }
                        break;
                }
                result = UnsafeNativeMethods.CallWindowProc(this.prevWndProcPtr, hWND, message, wParam, lParam);
                if (newMainWindow != IntPtr.Zero) {
                    // Subclass the new main window with the same delegate and keep its previous
                    // procedure for later forwarding.
                    this.prevWndProcPtr = UnsafeNativeHelper.SetWindowLong(newMainWindow, NativeMethods.GWL_WNDPROC, this.prevWndProc, true);
                }
            }
            catch (Exception e) {
                Tracer.WriteError(e);
            }
            return result;
        }
    }
}
