namespace Devart.Common.Ipc
{
  /// <summary>
  /// Handles a received IPC-command.
  /// </summary>
  public delegate void IpcCommandEventHandler<TCommand, TResult>(object sender, IpcCommandEventArgs<TCommand, TResult> e)
    where TCommand : struct
    where TResult : struct;
}
