/*
 * Lets the application read and write clipboard text and be told when the clipboard changes. The
 * static constructor creates a single hidden message-only window that joins the clipboard viewer
 * chain. WndProc turns clipboard notifications into the static ClipboardChanged event and passes
 * the messages on to the next viewer. SetText can briefly mute that event so the application's own
 * writes do not echo back, and Deinitialize leaves the chain and destroys the window.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

using Devart.Common;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant
{
  public sealed class ClipboardService : NativeWindow, IDisposable
  {
    private static ClipboardService service;
    /// <summary>
    /// Gate read by RaiseClipboardEvent; SetText clears it while writing without notification.
    /// </summary>
    private static bool processClipboardChanges;

    /// <summary>
    /// Handle of the next viewer in the chain, to which this window must forward clipboard
    /// messages.
    /// </summary>
    private IntPtr nextWindowInClipboardChain;
    private static EventHandler clipboardChanged;

    public static event EventHandler ClipboardChanged {
      add {
        EventHandler handler;
        EventHandler eventHandler = clipboardChanged;
        do {
          handler = eventHandler;
          EventHandler newHandler = (EventHandler)Delegate.Combine(handler, value);
          eventHandler = Interlocked.CompareExchange(ref clipboardChanged, newHandler, handler);
        } while (eventHandler != handler);
      }
      remove {
        EventHandler handler;
        EventHandler eventHandler = clipboardChanged;
        do {
          handler = eventHandler;
          EventHandler newHandler = (EventHandler)Delegate.Remove(handler, value);
          eventHandler = Interlocked.CompareExchange(ref clipboardChanged, newHandler, handler);
        } while (eventHandler != handler);
      }
    }

    static ClipboardService()
    {
      processClipboardChanges = true;
      service = new ClipboardService();
    }

    ~ClipboardService()
    {
      UnSubscribe(false);
    }

    private ClipboardService()
    {
      var cp = new CreateParams();
      cp.Caption = "Temporary Clipboard Window";
      cp.Parent = NativeMethods.HWND_MESSAGE;
      CreateHandle(cp);
      nextWindowInClipboardChain = UnsafeNativeMethods.SetClipboardViewer(this.Handle);
    }

    public static void SetText(string text)
    {
      SetText(text, false);
    }

    /// <summary>
    /// When raiseChangeEvent is false, notifications are suppressed and a 200 ms timer turns them
    /// back on, covering the change message caused by this write. If they are already suppressed,
    /// mute is false, so no second timer starts and the pending timer restores the flag. On failure
    /// the flag is restored at once. ExternalException and ThreadStateException are dropped
    /// silently, and other exceptions are reported.
    /// </summary>
    public static void SetText(string text, bool raiseChangeEvent)
    {
      bool mute = !raiseChangeEvent && processClipboardChanges;
      try {
        if (mute)
          processClipboardChanges = false;
        Clipboard.SetText(text);
        if (mute) {
          System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
          timer.Interval = 200;
          timer.Start();
          timer.Tick += (a, arg) => {
            timer.Dispose();
            processClipboardChanges = true;
          };
        }
      }
      catch (Exception ex) {
        if (mute)
          processClipboardChanges = true;
        if (!(ex is ExternalException || ex is ThreadStateException))
          GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "Could not set text into Clipboard");
      }
    }

    /// <summary>
    /// Returns an empty string, never null, when the clipboard holds no text or cannot be read.
    /// </summary>
    public static string GetText()
    {
      try {
        if (Clipboard.ContainsText())
          return Clipboard.GetText() ?? String.Empty;
      }
      catch (Exception ex) {
        if (!(ex is ExternalException || ex is ThreadStateException))
          GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "Could not get text from Clipboard");
      }
      return String.Empty;
    }

    protected override void WndProc(ref Message m)
    {
      base.WndProc(ref m);

      switch ((Win32.WM)m.Msg) {
      case Win32.WM.DRAWCLIPBOARD:
        RaiseClipboardEvent();
        UnsafeNativeMethods.SendMessage(nextWindowInClipboardChain, m.Msg, m.WParam, m.LParam);
        break;
      // When the window being removed is this one's successor, the link skips to the window after
      // it (lParam); otherwise the message goes on down the chain.
      case Win32.WM.CHANGECBCHAIN:
        if (m.WParam == nextWindowInClipboardChain)
          nextWindowInClipboardChain = m.LParam;
        else
          UnsafeNativeMethods.SendMessage(nextWindowInClipboardChain, m.Msg, m.WParam, m.LParam);
        break;
      }
    }

    public static void Deinitialize()
    {
      if (service != null) {
        service.Dispose();
        service = null;
      }
    }

    public void Dispose()
    {
      UnSubscribe(true);
      GC.SuppressFinalize(this);
    }

    
    /// <summary>
    /// Exceptions from subscribers are reported rather than thrown back into the window procedure.
    /// </summary>
    private void RaiseClipboardEvent()
    {
      if (processClipboardChanges) {
        try {
          if (clipboardChanged != null)
            clipboardChanged(this, EventArgs.Empty);
        }
        catch (Exception ex) {
          GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "Could not process Clipboard data changes");
        }
      }
    }

    /// <summary>
    /// Leaves the viewer chain in both cases, but destroys the window handle only from Dispose, not
    /// from the finalizer.
    /// </summary>
    private void UnSubscribe(bool suppressFinalize)
    {
      UnsafeNativeMethods.ChangeClipboardChain(Handle, nextWindowInClipboardChain);

      if (suppressFinalize && Handle != IntPtr.Zero)
        base.DestroyHandle();
    }
  }
}
