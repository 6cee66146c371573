/*
 * Entry point for a helper process that takes exactly one argument and turns it into either an
 * activate command or an open-URI command for a Visual Studio listener. A named mutex shared
 * across processes lets only one sender proceed at a time. The user may cancel if that mutex is
 * busy. The command is then sent over IPC, and each outcome maps to an ExitCode that becomes the
 * process exit value.
 */
#define CODE_ANALYSIS
using System;
using Devart.ReviewAssistant.Common;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;

static class InstanceGate {
  static Mutex _mutex;
  static Mutex OpMutex {
    get {
      if (_mutex == null) {
				_mutex = new Mutex(false, KnownNames.AppProcessName);
				// Granting full control to the world SID lets processes running under other
				// accounts open the same named mutex.
				MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
				MutexSecurity security = new MutexSecurity();
				security.AddAccessRule(rule);
				try {
				_mutex.SetAccessControl(security);
				} catch (PlatformNotSupportedException) {
					// Mono: named mutexes have no access control.
				}
      }
      return _mutex;
    }
  }

  static ExitCode GetMutex() {
    try {
      // A one-second probe decides whether to prompt. Choosing OK falls through to the longer wait
      // below, while Cancel ends with OpCanceled.
      if (!OpMutex.WaitOne(1000, false)) {
        if (DialogResult.Cancel == MessageBox.Show(UiResources.GetBusyMessage(), UiResources.GetCaption(), MessageBoxButtons.OKCancel, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2))
          return ExitCode.OpCanceled;
      }
    } catch (AbandonedMutexException) {
      // An abandoned-mutex exception means this thread now owns the mutex, so it is released
      // before the ordinary wait that follows.
      OpMutex.ReleaseMutex();
    }
    try {
      // Waits up to 120000 ms (two minutes). If the mutex is still held after that, the result is
      // NoProcess.
      return OpMutex.WaitOne(120000, false) ? ExitCode.Ok : ExitCode.NoProcess;
    } catch (AbandonedMutexException) {
      OpMutex.ReleaseMutex();
      return OpMutex.WaitOne(1, false) ? ExitCode.Ok : ExitCode.NoProcess;
    }
  }

	[SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", Justification = "Debug")]
	[STAThread]
	[SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "UriHandler", Justification = "Process name")]
  static int Main(string[] args) {
    ExitCode code = ExitCode.Ok;
    if (args.Length != 1)
      code = ExitCode.UsageError;
    else {
      ReviewUriParser.Register();
      try {
        // Surrounding double quotes are stripped, so "\"x\"" becomes "x". A malformed URI later
        // throws UriFormatException, which maps to UsageError.
        string parsedUri = args[0].Trim('\"');
        IpcCommand command;
        if (string.Equals(parsedUri, Consts.ActivateUriCommand, StringComparison.OrdinalIgnoreCase))
          command = new IpcActivateCommand();
        else
          command = new IpcOpenUriCommand(new Uri(Uri.UnescapeDataString(parsedUri)));

        code = GetMutex();
        if (code == ExitCode.Ok) {
          try {
            var handler = IpcService.Instance.GetCommandHandler(Devart.Common.Ipc.ListenerType.VisualStudio);
            var commandCont = new IpcCommandContainer(command);
            var status = IpcService.Instance.Send(handler, commandCont, 20000, true);
            // The send waits 20000 ms. A Timeout result maps to NoProcess, and any other
            // non-success result maps to FailedIpc.
            if (status != IpcResult.Success) {
              if (status==IpcResult.Timeout) {
                code = ExitCode.NoProcess;
              } else {
                code = ExitCode.FailedIpc;
              }
            }
          } catch (InvalidOperationException e) {
            code = ExitCode.FailedIpc;
            MessageBox.Show(e.Message, UiResources.GetCaption(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
          } catch (OperationCanceledException) {
            code = ExitCode.OpCanceled;
          } catch (TimeoutException) {
            code = ExitCode.NoProcess;
          }
        }
      } catch (UriFormatException) {
        code = ExitCode.UsageError;
      }
    }
    // The usage message covers both a wrong argument count and an unparsable URI.
    if (code == ExitCode.UsageError)
      MessageBox.Show(UiResources.GetErrorPrefix() + Environment.NewLine + UiResources.GetHelpHint(), UiResources.GetCaption(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
    
    return (int)code;
  }
}
