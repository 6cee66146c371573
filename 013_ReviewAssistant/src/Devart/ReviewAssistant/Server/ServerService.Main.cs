/*
 * The server's start (the repository holds no Main): run by a service host (the Windows service manager, or
 * mono-service) it runs the ServerService; run with -console it starts the same OnStart path in this process,
 * writes the service's log to the console and runs until the process is ended (it exits with 1 when the start
 * failed).
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;

namespace Devart.ReviewAssistant.Server
{
  public sealed partial class ServerService
  {
    private const string ConsoleSwitch = "-console";

    private static void Main(string[] args)
    {
      if (Array.IndexOf(args, ConsoleSwitch) < 0)
      {
        ServiceBase.Run(new ServerService());
        return;
      }

      Trace.Listeners.Add(new ConsoleTraceListener());
      var service = new ServerService();
      service.OnStart(args);
      if (!ReviewAssistantService.IsOpen)
        Environment.Exit(1);
      Thread.Sleep(Timeout.Infinite);
    }
  }
}
