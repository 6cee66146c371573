/*
 * Client side of the named-pipe IPC. It finds listener pipes by name pattern, connects to one,
 * writes a command through the adapter and reads back a four-byte result within a timeout. Send
 * turns every failure into the adapter's timeout or failed result instead of an exception; only a
 * null identifier throws. TimeoutReader performs the final read on a worker thread, so the wait is
 * bounded by the timeout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Threading;

namespace Devart.Common.Ipc {
  public class PipeClient<TCommand, TResult> where TCommand : struct where TResult : struct {
    private readonly IIpcAdapter<TCommand, TResult> adapter;

    public PipeClient(IIpcAdapter<TCommand, TResult> ipcAdapter) {
      adapter = ipcAdapter;
    }

    /// <summary>
    /// Test a pipe connection.
    /// </summary>
    /// <param name="pipeIdentifier"></param>
    /// <returns>true - connection is alive; otherwise - false.</returns>
    public bool IsAlive(PipeIdentifier pipeIdentifier) {
      if(pipeIdentifier == null) {
        return false;
      }

      // Uses a fixed 1000 ms timeout and no foreground permission. Any reply other than the
      // adapter's processed result, including a timeout or failed result, means not alive.
      return Send(pipeIdentifier, adapter.GetPingCommand(), 1000, false).Equals(adapter.GetProcessedResult());
    }

    /// <summary> 
    /// Returns collection of pipe identifier.
    /// </summary>
    /// <param name="listenerTypes">The types of active listeners.</param>
    public List<PipeIdentifier> GetPipeIdentifiers(params ListenerType[] listenerTypes) {
      List<PipeIdentifier> list = new List<PipeIdentifier>();
      // Pipe names start with the adapter prefix and a dot (PipeIdentifier.PipeName), so prefix P
      // gives the pattern P.*. Names that
      // PipeIdentifier.Parse rejects are skipped. A null listenerTypes keeps every parsed
      // identifier, while an empty array keeps none.
      foreach(string pipeName in GetPipeNames(adapter.GetPipePrefix() + ".*")) {
        PipeIdentifier id = PipeIdentifier.Parse(adapter.GetPipePrefix(), pipeName);
        if(id != null) {
          if(listenerTypes == null || Array.IndexOf(listenerTypes, id.ListenerType) >= 0) {
            list.Add(id);
          }
        }
      }
      return list;
    }

    static string[] GetPipeNames(string searchPattern) {
      try {
        return Array.ConvertAll(FastDirectoryEnumerator.GetFiles(@"\\.\pipe\", searchPattern, SearchOption.TopDirectoryOnly), fileData => fileData.Name);
      }
      catch(TypeLoadException) {
        // No kernel32 FindFirstFile (Mono: EntryPointNotFoundException, or DllNotFoundException):
        // there a pipe is the Unix socket CoreFxPipe_<name> in the temporary folder.
        const string socketPrefix = "CoreFxPipe_";
        return Array.ConvertAll(Directory.GetFiles(Path.GetTempPath(), socketPrefix + searchPattern), path => Path.GetFileName(path).Substring(socketPrefix.Length));
      }
    }
   
    public bool NamedPipeDoesNotExist(String pipeName, int timeout) {
      // Makes at most two attempts, 100 ms apart. It returns true when the pipe is reported
      // missing (last error 0 or ERROR_FILE_NOT_FOUND) or when the check itself throws (false
      // where kernel32 is missing). It returns
      // false after two attempts that did not report it missing, whether the wait succeeded or
      // failed with another error.
      int tries = 2;
      string pipeFullPath = System.IO.Path.GetFullPath(@"\\.\pipe\" + pipeName);
      while(true) {
        try {
          if(!UnsafeNativeMethods.WaitNamedPipe(pipeFullPath, timeout)) {
            int lastError = Marshal.GetLastWin32Error();
            if(lastError == 0) {
              return true;
            } else if(lastError == UnsafeNativeMethods.ERROR_FILE_NOT_FOUND) {
              return true;
            }
          }
        }
        catch(TypeLoadException) {
          // No kernel32 WaitNamedPipe (Mono: EntryPointNotFoundException, or
          // DllNotFoundException): the check is skipped and Connect finds out.
          return false;
        }
        catch(Exception e) {
          Tracer.WriteError(e);
          return true;
        }
        tries--;
        if(tries == 0)
          break;
        Thread.Sleep(100);
      }
      return false;
    }

    /// <summary>
    /// Sends IPC-command to the specified process and returns result.
    /// </summary>
    /// <param name="pipeIdentifier">Process pipe identifier.</param>
    /// <param name="command">The IPC-command to send.</param>
    /// <param name="timeOut">The number of milliseconds to wait for the server to respond.</param>
    /// <param name="allowSetForeground">Allowing to bring the server's window to the foreground.</param>
    /// <returns>Result of the operation.</returns>
    public TResult Send(PipeIdentifier pipeIdentifier, TCommand command, int timeOut, bool allowSetForeground) {
      if(pipeIdentifier == null)
        throw new ArgumentNullException("pipeIdentifier");
      try {
        // Impersonation level lets the server act with this client's identity.
        NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeIdentifier.PipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Impersonation);
        try {
          Tracer.WriteInfo("Sending IPC-command to process ");
          // A timeOut of zero or less skips the existence check and goes straight to Connect.
          if(timeOut > 0 && NamedPipeDoesNotExist(pipeIdentifier.PipeName, timeOut)) {
            return adapter.GetTimeoutResult();
          }
          try {
            pipeClient.Connect(timeOut);
          }
          catch {
            return adapter.GetTimeoutResult();
          }

          Tracer.WriteInfo("PipeClient is connected to PipeServer");

          if(allowSetForeground) {
            // Granted before the command is written, so the server may bring its window forward
            // while it handles the command.
            try {
              UnsafeNativeMethods.AllowSetForegroundWindow((uint)pipeIdentifier.ProcessId);
            }
            catch(TypeLoadException) {
              // No user32 AllowSetForegroundWindow (Mono): nothing to allow.
            }
          }

          adapter.SerializeCommand(pipeClient, ref command);
          Tracer.WriteInfo("IpcCommand is serialized " + adapter.GetCommandName(ref command));

          // The reply is read as a four-byte integer in this machine's byte order and mapped by
          // IntToResult. If the read does not finish in time, the converted value is ignored and
          // the timeout result is returned.
          byte[] buf = new byte[4];
          bool readResult = TimeoutReader.Read(pipeClient, buf, 0, 4, timeOut);
          TResult result = adapter.IntToResult(BitConverter.ToInt32(buf, 0));

          Tracer.WriteInfo("Received result for the sent command " + result);

          return readResult ? result : adapter.GetTimeoutResult();
        }
        finally {
          ((IDisposable)pipeClient).Dispose();
        }
      }
      catch {
      }
      // Any exception, including one from serialization or disposal, ends here with the adapter's
      // failed result.
      return adapter.GetFailedResult();
    }

    public class TimeoutReader {
      private TimeoutReader() {
      }

      /// <summary>
      /// A negative timeout reads synchronously and succeeds only if all count bytes arrive in one
      /// Read. Otherwise the caller still blocks, joined to a worker thread that waits up to
      /// timeout milliseconds for the read to complete.
      /// </summary>
      public static bool Read(NamedPipeClientStream pipeClient, byte[] buffer, int offset, int count, int timeout) {
        if(timeout < 0)
          return pipeClient.Read(buffer, offset, count) == count;
        else {
          TimeoutReader tr = new TimeoutReader();
          tr.pipeClient = pipeClient;
          tr.buffer = buffer;
          tr.offset = offset;
          tr.count = count;
          tr.timeout = timeout;

          tr.oThread = new Thread(tr.ReadThread);
          tr.oThread.Start();

          tr.oThread.Join();

          return tr.success;
        }
      }

      private NamedPipeClientStream pipeClient;
      private byte[] buffer;
      private int offset;
      private int count;
      private int timeout;
      private Thread oThread;
      private bool success;
      private EventWaitHandle complete;
      private object syncRoot = new object();

      /// <summary>
      /// May run after ReadThread has stopped waiting. The lock and null check keep it from
      /// signalling a handle that has already been closed.
      /// </summary>
      void OnReadComplete(IAsyncResult iar) {
        lock(syncRoot) {
          if(complete != null)
            complete.Set();
        }
      }

      private void ReadThread() {
        complete = new EventWaitHandle(false, EventResetMode.ManualReset);
        try {
          IAsyncResult iar = pipeClient.BeginRead(buffer, offset, count, OnReadComplete, null);
          // success becomes true only if the read completes within timeout with all count bytes;
          // if BeginRead or EndRead throws, it stays false.
          success = complete.WaitOne(timeout, false) && pipeClient.EndRead(iar) == count;
        }
        catch {
        }
        // Closing under the lock pairs with OnReadComplete, so a late callback sees null instead
        // of a closed handle.
        lock(syncRoot) {
          complete.Close();
          complete = null;
        }
      }

    }



  };
}
