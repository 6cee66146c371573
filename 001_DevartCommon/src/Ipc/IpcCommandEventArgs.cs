/*
 * Carries one IPC command to event handlers and lets a handler hand back a result; both are value
 * types.
 */
namespace Devart.Common.Ipc
{
  using System;

  /// <summary>
  /// Encapsulate information about received IPC-command.
  /// </summary>
  /// <typeparam name="TCommand">Type of IPC-command.</typeparam>
  /// <typeparam name="TResult">Type of result.</typeparam>
  public class IpcCommandEventArgs<TCommand, TResult> : EventArgs
    where TCommand : struct
    where TResult : struct
  {
    public IpcCommandEventArgs(TCommand command)
    {
      this.Command = command;
    }

    /// <summary>
    /// Represents an IPC-command.
    /// </summary>
    public TCommand Command
    {
      get;
      private set;
    }

    /// <summary>
    /// Represents a result of processing of IPC-command.
    /// </summary>
    public TResult Result
    {
      // Holds default(TResult) until a handler sets it.
      get;
      set;
    }
  }
}
