using System;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Devart.Common;
using Devart.Common.Ipc;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// What the pipe server and client of IpcService need from Review Assistant: the pipe prefix, the
	/// commands' format on the pipe (IpcCommandContainer), the IpcResult values and the client's main thread.
	/// </summary>
	internal sealed class IpcAdapter : IIpcAdapter<IpcCommandContainer, IpcResult>
	{
		// The first part of every pipe name (PipeIdentifier.PipeName); it holds no dot.
		private const string PipePrefix = "ReviewAssistant";

		private readonly IpcAppCloseListener appCloseListener = new IpcAppCloseListener();

		public string GetPipePrefix()
		{
			return PipePrefix;
		}

		public AppCloseListenerBase GetAppCloseListener()
		{
			return appCloseListener;
		}

		public IpcCommandContainer GetPingCommand()
		{
			return new IpcCommandContainer(new IpcPingCommand());
		}

		public bool IsPingCommand(ref IpcCommandContainer command)
		{
			return command.Commands.Count > 0 && command.Commands.All(c => c is IpcPingCommand);
		}

		public string GetCommandName(ref IpcCommandContainer command)
		{
			return string.Join(", ", command.Commands.Select(c => c.CommandType.ToString()));
		}

		public void SerializeCommand(Stream stream, ref IpcCommandContainer command)
		{
			command.Serialize(stream);
		}

		public void DeserializeCommand(Stream stream, ref IpcCommandContainer command)
		{
			command.Deserialize(stream);
		}

		public IpcResult GetProcessedResult()
		{
			return IpcResult.Success;
		}

		public IpcResult GetTimeoutResult()
		{
			return IpcResult.Timeout;
		}

		public IpcResult GetFailedResult()
		{
			return IpcResult.Error;
		}

		public bool AreResultsEqual(IpcResult result1, IpcResult result2)
		{
			return result1 == result2;
		}

		public IpcResult IntToResult(int value)
		{
			return (IpcResult)value;
		}

		public int ResultToInt(IpcResult result)
		{
			return (int)result;
		}

		public void BeginInvoke(Delegate method, object arg)
		{
			SafeInvoker.BeginInvoke(method, DispatcherPriority.Normal, arg);
		}

		public object SafeInvoke(Delegate method, object[] args)
		{
			// A received command runs on the client's main thread (SafeInvoker.SetCurrentThreadAsMain).
			// Mono's Dispatcher.Invoke never returns, so there it runs on the pipe's thread.
			if (Type.GetType("Mono.Runtime") == null)
			{
				return SafeInvoker.Invoke(method, args);
			}

			try
			{
				return method.DynamicInvoke(args);
			}
			catch (Exception exception)
			{
				Tracer.WriteError(exception);
				return null;
			}
		}
	}
}
