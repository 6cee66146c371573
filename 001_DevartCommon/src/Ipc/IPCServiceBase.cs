/*
 * Wraps a named-pipe server and client that are given the same adapter, which supplies result
 * comparison, posting and the application-close listener. A process calls InitializeListener to
 * start its server. Commands arriving there are relayed to IpcCommandReceived subscribers, and the
 * server stops on its own when the main window is destroyed. Other processes are found with
 * GetActiveListeners and addressed through the Send overloads, which go through the pipe client
 * with a timeout. PostSelfCallMessage bypasses the pipes and hands a command to the adapter's
 * BeginInvoke, raising SelfCallCommandReceived when it runs.
 */
namespace Devart.Common.Ipc
{
  using System;
  using System.Collections.Generic;

  /// <summary>
  /// Service that provides inter-process communication.
  /// </summary>
  /// <typeparam name="TCommand">Type of IPC-command.</typeparam>
  /// <typeparam name="TResult">Type of result.</typeparam>
  /// <remarks>
  /// This service implements Server/Client pattern for IPC communication based on named pipes.
  /// Concrete adapter of this service should be provided by inheritors.
  /// </remarks>
  [CLSCompliant(true)]
  public abstract class IPCServiceBase<TCommand, TResult>
    where TCommand : struct
    where TResult : struct
  {
    /// <summary>
    /// Pipe server.
    /// </summary>
    public readonly PipeServer<TCommand, TResult> PipeServer;

    /// <summary>
    /// Pipe client.
    /// </summary>
    public readonly PipeClient<TCommand, TResult> PipeClient;

    internal readonly IIpcAdapter<TCommand, TResult> adapter;

    private IpcCommandEventHandler<TCommand, TResult> receivedCommandEventHandler;
    private IpcCommandEventHandler<TCommand, TResult> selfCallCommandEventHandler;

    /// <summary>
    /// Initializes a new instance of IPCService class.
    /// </summary>
    public IPCServiceBase(IIpcAdapter<TCommand, TResult> ipcAdapter)
    {
      adapter = ipcAdapter;
      PipeServer = new PipeServer<TCommand, TResult>(ipcAdapter);
      PipeClient = new PipeClient<TCommand, TResult>(ipcAdapter);
    }

    /// <summary>
    /// Encapsulate information about received IPC-command.
    /// </summary>
    public event IpcCommandEventHandler<TCommand, TResult> IpcCommandReceived
    {
      // Handlers are stored here, not on PipeServer. The relay set up in InitializeListener reads
      // this field on each command, so handlers added after the listener starts still receive
      // commands.
      add { receivedCommandEventHandler = (IpcCommandEventHandler<TCommand, TResult>)Delegate.Combine(receivedCommandEventHandler, value); }
      remove { receivedCommandEventHandler = (IpcCommandEventHandler<TCommand, TResult>)Delegate.Remove(receivedCommandEventHandler, value); }
    }

    /// <summary>
    /// Encapsulate information about self-call.
    /// </summary>
    /// <seealso cref="PostSelfCallMessage"/>
    public event IpcCommandEventHandler<TCommand, TResult> SelfCallCommandReceived
    {
      add { selfCallCommandEventHandler = (IpcCommandEventHandler<TCommand, TResult>)Delegate.Combine(selfCallCommandEventHandler, value); }
      remove { selfCallCommandEventHandler = (IpcCommandEventHandler<TCommand, TResult>)Delegate.Remove(selfCallCommandEventHandler, value); }
    }

    /// <summary>
    /// Active listener of this process.
    /// </summary>
    public PipeIdentifier Listener
    {
      // Null while the server is not active, so a non-null value means this process is currently
      // listening.
      get { return PipeServer.IsActive ? PipeServer.PipeIdentifier : null; }
    }

    /// <summary>
    /// Initializes a listener.
    /// </summary>
    /// <param name="listenerType">The type of listener.</param>
    /// <returns>Identifier of new listener.</returns>
    public PipeIdentifier InitializeListener(ListenerType listenerType)
    {
      PipeServer.Start(listenerType);
      // Subscribers see a null sender. Any exception they throw is traced and swallowed here, so
      // it never reaches PipeServer. Each call to InitializeListener adds another subscription to
      // PipeServer and to the close listener.
      PipeServer.IpcCommandReceived += (sender, e) =>
      {
        try
        {
          if (receivedCommandEventHandler != null)
            receivedCommandEventHandler(null, e);
        }
        catch (Exception exc)
        {
          Tracer.WriteError(exc);
        }
      };

      // When this listener reports the main window destroyed, the server stops itself through
      // _this_appCloseListener_MainWindowDestroy.
      AppCloseListenerBase listener = adapter.GetAppCloseListener();
      listener.InitializeListener();
      listener.MainWindowDestroy += _this_appCloseListener_MainWindowDestroy;
      return PipeServer.PipeIdentifier;
    }

    /// <summary>
    /// Finalizes a listener.
    /// </summary>
    public void FinalizeListener()
    {
      PipeServer.Stop();
    }

    /// <summary>
    /// Sends IPC-command to the specified process and returns result.
    /// </summary>
    /// <param name="pipeIdentifier">Pipe indentifier</param>
    /// <param name="command">The IPC-command to send.</param>
    /// <param name="timeOut">The number of milliseconds to wait for the server to respond.</param>
    /// <param name="expected">The result expected by the caller.</param>
    /// <returns>Result of the operation.</returns>
    public bool Send(PipeIdentifier pipeIdentifier, TCommand command, TResult expected, int timeOut)
    {
      // Always lets the target take the foreground, then reduces its reply to a yes/no match
      // against expected using the adapter's AreResultsEqual. A timeout or failed result therefore
      // counts as a match only if the adapter treats it as equal to expected.
      return adapter.AreResultsEqual(Send(pipeIdentifier, command, timeOut, true), expected);
    }

    /// <summary>
    /// Sends IPC-command to the specified process and returns result.
    /// </summary>
    /// <param name="pipeIdentifier">Pipe indentifier</param>
    /// <param name="command">The IPC-command to send.</param>
    /// <param name="timeOut">The number of milliseconds to wait for the server to respond.</param>
    /// <returns>Result of the operation.</returns>
    public TResult Send(PipeIdentifier pipeIdentifier, TCommand command, int timeOut)
    {
      // Does not let the target process take the foreground.
      return Send(pipeIdentifier, command, timeOut, false);
    }

    /// <summary>
    /// Sends IPC-command to the specified process and returns result.
    /// </summary>
    /// <param name="pipeIdentifier">Pipe indentifier</param>
    /// <param name="command">The IPC-command to send.</param>
    /// <param name="timeOut">The number of milliseconds to wait for the server to respond.</param>
    /// <param name="allowSetForeground">Allowing to bring the server's window to the foreground.</param>
    /// <returns>Result of the operation.</returns>
    public TResult Send(PipeIdentifier pipeIdentifier, TCommand command, int timeOut, bool allowSetForeground)
    {
      return PipeClient.Send(pipeIdentifier, command, timeOut, allowSetForeground);
    }

    /// <summary>
    /// Posts IPC-command to own process.
    /// </summary>
    /// <param name="command">The IPC-command to send.</param>
    public void PostSelfCallMessage(TCommand command)
    {
      // The handler field is read when the posted delegate runs, not when it is posted, so a
      // subscriber removed in between gets nothing. Any Result a handler sets on the args is
      // discarded.
      adapter.BeginInvoke(new Action<TCommand>(e =>
          {
            if (selfCallCommandEventHandler != null)
            {
              IpcCommandEventArgs<TCommand, TResult> args = new IpcCommandEventArgs<TCommand, TResult>(e);
              selfCallCommandEventHandler(null, args);
            }
          }), command);
    }

    /// <summary>
    /// Gets a identifiers of active listeners.
    /// </summary>
    /// <returns>List of identifiers.</returns>
    public List<PipeIdentifier> GetActiveListeners()
    {
      // Only Standalone and VisualStudio listeners are enumerated (SingleInstance and GUI are
      // VisualStudio).
      List<PipeIdentifier> list = PipeClient.GetPipeIdentifiers(ListenerType.Standalone, ListenerType.VisualStudio);
      // An identifier is kept only when its process can be found and the close listener reports
      // that process's main window alive, or, for a process without a main window handle (every
      // process on Mono), when its pipe answers a ping. Null identifiers, exited processes
      // (GetProcessById throws) and any exception all remove the entry.
      list.RemoveAll(pipeIdentifier =>
        {
          if (pipeIdentifier != null)
            try
            {
              using (System.Diagnostics.Process process = System.Diagnostics.Process.GetProcessById(pipeIdentifier.ProcessId))
              if (process != null)
              {
                if (process.MainWindowHandle == IntPtr.Zero)
                  return !PipeClient.IsAlive(pipeIdentifier);
                return !adapter.GetAppCloseListener().IsMainWindowAlive(process);
              }
            }
            catch
            {
            }
          return true;
        });
      return list;
    }

    private void _this_appCloseListener_MainWindowDestroy(object sender, System.EventArgs e)
    {
      // Unsubscribing first means a second destroy notification cannot stop the server again. This
      // relies on GetAppCloseListener returning the same listener that InitializeListener
      // subscribed to.
      adapter.GetAppCloseListener().MainWindowDestroy -= _this_appCloseListener_MainWindowDestroy;
      FinalizeListener();
    }
  }
}
