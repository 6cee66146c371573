/*
 * Example host. Visual Studio can't run here, so this program does the client's part of the IPC and no
 * more: it starts the listener as 011's ReviewAssistantService.Initialize does and prints each command it
 * receives (the client would open the link or show the Board instead). Run it, then RassHandler.exe with a
 * review link or the activate word.
 */
using System;
using System.Windows.Threading;
using Devart.Common.Ipc;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Examples
{
	internal static class Program
	{
		private static void Main()
		{
			IpcService.Instance.InitializeListener(ListenerType.VisualStudio);
			IpcService.Instance.IpcCommandReceived += new IpcCommandEventHandler<IpcCommandContainer, IpcResult>((param0, param1) =>
			{
				param1.Result = IpcResult.Success;
				foreach (IpcCommand command in param1.Command.Commands)
				{
					if (!(command is IpcPingCommand))
					{
						var openUriCommand = command as IpcOpenUriCommand;
						Console.WriteLine(openUriCommand != null ? command.CommandType + " " + openUriCommand.Uri : command.CommandType.ToString());
					}
				}
			});
			Console.WriteLine("Listening on " + IpcService.Instance.Listener);

			// The client's main thread, on which it handles the commands (on Mono they run on the pipe's thread).
			SafeInvoker.SetCurrentThreadAsMain();
			Dispatcher.Run();
		}
	}
}
