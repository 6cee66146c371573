using System;
using System.Threading;
using Devart.Common.Ipc;
using Devart.ReviewAssistant.Common;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  public class IpcTests
  {
    static readonly object sync = new object();
    static IpcCommand lastReceived;

    // IpcService is one per process and each InitializeListener adds a relay, so the tests share one
    // listener, started as 011's ReviewAssistantService.Initialize starts it.
    static PipeIdentifier StartListener()
    {
      lock (sync)
      {
        if (IpcService.Instance.Listener == null)
        {
          IpcService.Instance.InitializeListener(ListenerType.VisualStudio);
          IpcService.Instance.IpcCommandReceived += (sender, e) =>
          {
            e.Result = IpcResult.Success;
            foreach (IpcCommand command in e.Command.Commands)
              lastReceived = command;
          };
          // The server creates its pipe on a worker thread.
          PipeIdentifier started = IpcService.Instance.Listener;
          SpinWait.SpinUntil(() => IpcService.Instance.PipeClient.GetPipeIdentifiers(null).Contains(started), 5000);
        }
        return IpcService.Instance.Listener;
      }
    }

    // Sends as RassHandler does (20 s, allowing the foreground) and returns what the listener got.
    static IpcCommand SendThroughPipe(IpcCommand command)
    {
      PipeIdentifier listener = StartListener();
      // The handler finds the client among the active listeners as GUI.
      Assert.Contains(listener, IpcService.Instance.GetActiveListeners().FindAll(l => l.ListenerType == ListenerType.VisualStudio));
      lastReceived = null;
      IpcResult result = IpcService.Instance.Send(listener, new IpcCommandContainer(command), 20000, true);
      Assert.Equal(IpcResult.Success, result);
      return lastReceived;
    }

    [Fact]
    public void OpenUriCommandArrivesWithTheSameUri()
    {
      var uri = new Uri("devartreview://localhost:85/ra/Review?project=P1&reviewId=12");
      var received = Assert.IsType<IpcOpenUriCommand>(SendThroughPipe(new IpcOpenUriCommand(uri)));
      Assert.Equal(uri, received.Uri);
      Assert.Equal(uri.OriginalString, received.Uri.OriginalString);
    }

    [Fact]
    public void ActivateCommandArrivesAsActivate()
    {
      Assert.IsType<IpcActivateCommand>(SendThroughPipe(new IpcActivateCommand()));
    }

    [Fact]
    public void SendWithNoListenerGivesTheNoProcessResult()
    {
      // RassHandler maps IpcResult.Timeout and a TimeoutException from GetCommandHandler to ExitCode.NoProcess.
      PipeIdentifier nobody = PipeIdentifier.Create("ReviewAssistant", ListenerType.VisualStudio);
      Assert.Equal(IpcResult.Timeout, IpcService.Instance.Send(nobody, new IpcCommandContainer(new IpcActivateCommand()), 1000, true));
      Assert.Throws<TimeoutException>(() => IpcService.Instance.GetCommandHandler(ListenerType.Standalone));
    }
  }
}
