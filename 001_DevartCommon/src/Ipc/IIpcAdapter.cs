/*
 * What the pipe server and client need from the application: the pipe prefix, how commands are
 * written to and read from a pipe, how results map to the four bytes sent back, the ping command,
 * the special results, and how calls are marshalled to the application's thread.
 */
namespace Devart.Common.Ipc
{
  using System;
  using System.IO;

  public interface IIpcAdapter<TCommand, TResult>
    where TCommand : struct
    where TResult : struct
  {
    string GetPipePrefix();

    AppCloseListenerBase GetAppCloseListener();

    TCommand GetPingCommand();

    bool IsPingCommand(ref TCommand command);

    string GetCommandName(ref TCommand command);

    void SerializeCommand(Stream stream, ref TCommand command);

    void DeserializeCommand(Stream stream, ref TCommand command);

    TResult GetProcessedResult();

    TResult GetTimeoutResult();

    TResult GetFailedResult();

    bool AreResultsEqual(TResult result1, TResult result2);

    TResult IntToResult(int value);

    int ResultToInt(TResult result);

    void BeginInvoke(Delegate method, object arg);

    object SafeInvoke(Delegate method, object[] args);
  }
}
