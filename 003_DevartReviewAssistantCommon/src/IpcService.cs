using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Devart.Common.Ipc;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// The IPC of Review Assistant: the client listens (InitializeListener) and handles IpcCommandReceived; the URI
	/// handler finds the client with GetCommandHandler and sends it a command; a client tells the others about
	/// changed read states with SendBroadcast.
	/// </summary>
	public sealed class IpcService : IPCServiceBase<IpcCommandContainer, IpcResult>
	{
		// How long a broadcast waits for each listener.
		private const int BroadcastTimeout = 1000;

		private static readonly IpcService instance = new IpcService();

		private IpcService()
			: base(new IpcAdapter())
		{
		}

		public static IpcService Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Returns the active listener of the given type; when there are several, the user picks one.
		/// </summary>
		/// <exception cref="TimeoutException">No listener of that type is active.</exception>
		/// <exception cref="OperationCanceledException">The user cancelled the choice.</exception>
		/// <exception cref="InvalidOperationException">The user chose none.</exception>
		public PipeIdentifier GetCommandHandler(ListenerType listenerType)
		{
			List<PipeIdentifier> handlers = GetActiveListeners().FindAll(handler => handler.ListenerType == listenerType);
			if (handlers.Count == 0)
			{
				throw new TimeoutException("No running Review Assistant listens for commands.");
			}

			return handlers.Count == 1 ? handlers[0] : SelectCommandHandler(handlers);
		}

		/// <summary>
		/// Sends the command to every active listener but this process's own.
		/// </summary>
		public void SendBroadcast(IpcCommand command)
		{
			var container = new IpcCommandContainer(command);
			foreach (PipeIdentifier listener in GetActiveListeners())
			{
				if (!listener.Equals(Listener))
				{
					Send(listener, container, BroadcastTimeout);
				}
			}
		}

		// The dialog is WPF, which Mono lacks: kept out of GetCommandHandler so that the one-listener path runs there.
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static PipeIdentifier SelectCommandHandler(IList<PipeIdentifier> handlers)
		{
			return SelectProgramDialog.SelectCommandHandler(handlers);
		}
	}
}
