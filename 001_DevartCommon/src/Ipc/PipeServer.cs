/*
 * Serves commands over a named pipe. Start creates the PipeIdentifier once and launches background
 * PipeWorker threads. Each worker opens a pipe instance, waits for a client, reads a TCommand
 * through the IIpcAdapter, runs it through IpcCommandReceived and writes back a four-byte result.
 * Workers share _countOfWorkerPipes, the number not currently serving a client, to decide when to
 * spawn another listener. Stop sets _needStop and wakes the waiting workers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Devart.Common.Ipc
{
	public class PipeServer<TCommand, TResult>
		where TCommand : struct
		where TResult : struct
	{
		public PipeServer(IIpcAdapter<TCommand, TResult> ipcAdapter)
		{
			_ipcAdapter = ipcAdapter;
		}
		
		readonly IIpcAdapter<TCommand, TResult> _ipcAdapter;
		
		/// <summary>
		/// Starts as true, so IsActive is false until Start clears it; it is volatile because
		/// workers poll it while Stop sets it from another thread.
		/// </summary>
		volatile bool _needStop = true;

		PipeIdentifier _pipeIdentifier;
		
		public event IpcCommandEventHandler<TCommand, TResult> IpcCommandReceived;
		
		List<Thread> _threads = new List<Thread>();
		
		volatile int _countOfWorkerPipes;

		public bool IsActive => !_needStop;

		public PipeIdentifier PipeIdentifier => _pipeIdentifier;

		object locker = new object();
		
		public void PipeWorker()
		{
			Interlocked.Increment(ref this._countOfWorkerPipes);
			
			try
			{
				var pipeSecurity = new PipeSecurity();

				PostAccess(pipeSecurity, WellKnownSidType.BuiltinUsersSid, 
					PipeAccessRights.ReadData | PipeAccessRights.WriteData | 
					PipeAccessRights.ReadAttributes | PipeAccessRights.WriteAttributes |
					PipeAccessRights.ReadExtendedAttributes | PipeAccessRights.WriteExtendedAttributes |
					PipeAccessRights.ReadPermissions);
				PostAccess(pipeSecurity, WellKnownSidType.CreatorOwnerSid, PipeAccessRights.FullControl);
				try
				{
					pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().User, PipeAccessRights.FullControl, AccessControlType.Allow));
				}
				catch
				{
				}
				PostAccess(pipeSecurity, WellKnownSidType.LocalSystemSid, PipeAccessRights.FullControl);

				bool traced = false;
				while (!_needStop)
				{
					try
					{
						using (var pipe = CreatePipe(pipeSecurity))
						{
							if (!traced)
							{
								Tracer.WriteInfo("PipeServer is started: " + _pipeIdentifier);
								traced = true;
							}
							
							// Blocks until a client connects; the empty connections made by Stop
							// also end this wait, which is why _needStop is checked right after.
							pipe.WaitForConnection();

							if (_needStop)
								return;

							// The worker leaves the idle count before spawning, so if it was the
							// last idle worker the count is zero and a new listener starts. With
							// one worker, 1 becomes 0, a thread is spawned, and that thread's own
							// increment brings the count back to 1.
							Interlocked.Decrement(ref this._countOfWorkerPipes);
							try
							{
								traced = false;
								
								this.SpawnWorkerThreadIfNeeded();
								
								TResult result;
								bool loggingMode;
								object invokeResult;

								var command = new TCommand();
								_ipcAdapter.DeserializeCommand(pipe, ref command);

								// A ping is served without tracing; setting traced also skips the
								// "started" trace on the next pipe instance.
								loggingMode = _ipcAdapter.IsPingCommand(ref command);
								if (!loggingMode)
									Tracer.WriteInfo("IpcCall: " + _ipcAdapter.GetCommandName(ref command));
								else
									traced = true;

								if (_ipcAdapter.IsPingCommand(ref command))
									result = _ipcAdapter.GetProcessedResult();
								else
								{
									var execute = new Func<TCommand, TResult>(SafeExecuteReceivedCommand);
									invokeResult = _ipcAdapter.SafeInvoke(execute, new object[] { command });
									// Any value from SafeInvoke that is not a TResult, such as
									// null, becomes the adapter's failed result.
									if (invokeResult is TResult)
										result = (TResult)invokeResult;
									else
										result = _ipcAdapter.GetFailedResult();
								}

								// The reply is exactly four bytes in the machine's byte order,
								// taken from ResultToInt.
								pipe.Write(BitConverter.GetBytes(_ipcAdapter.ResultToInt(result)), 0, 4);

								if (!loggingMode)
									Tracer.WriteInfo("IpcResult: " + result);
							}
							finally
							{
								Interlocked.Increment(ref this._countOfWorkerPipes);
							}
						}
					}
					catch
					{
					}
				}
			}
			finally
			{
				Interlocked.Decrement(ref this._countOfWorkerPipes);
			}
		}

		NamedPipeServerStream CreatePipe(PipeSecurity pipeSecurity)
		{
			try
			{
				// A maximum instance count of -1 lets every worker thread open its own instance of
				// the same pipe name.
				return new NamedPipeServerStream(_pipeIdentifier.PipeName, PipeDirection.InOut,
							-1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0, pipeSecurity,
							HandleInheritability.None, PipeAccessRights.ChangePermissions);
			}
			catch (PlatformNotSupportedException)
			{
				// Mono has no pipe security: the pipe is a Unix socket guarded by its file's permissions.
				return new NamedPipeServerStream(_pipeIdentifier.PipeName, PipeDirection.InOut,
							-1, PipeTransmissionMode.Byte, PipeOptions.None, 0, 0);
			}
		}

		void PostAccess(PipeSecurity pipeSecurity, WellKnownSidType type, PipeAccessRights rights)
		{
			try
			{
				pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(type, null),
					rights, AccessControlType.Allow));
			}
			catch
			{
			}
		}

		public PipeIdentifier Start(ListenerType listenerType)
		{
			if (_pipeIdentifier == null)
				_pipeIdentifier = PipeIdentifier.Create(_ipcAdapter.GetPipePrefix(), listenerType);

			if (!IsActive)
			{
				Tracer.WriteInfo("PipeServer.Start: " + _pipeIdentifier);
				
				_needStop = false;
				
				SpawnWorkerThreadIfNeeded();
			}

			return _pipeIdentifier;
		}

		public void Stop()
		{
			if (IsActive)
			{
				Tracer.WriteInfo("PipeServer.Stop " + _pipeIdentifier);

				_needStop = true;

				// One client connects for each idle worker counted at this moment, each with a 200
				// ms timeout, so every waiting worker wakes, sees _needStop and returns.
				lock (this.locker)
				{
					_threads.Clear();
					
					// release any waiting threads by null call
					for (int i = _countOfWorkerPipes; i > 0; i--)
					{
						using (var client = new NamedPipeClientStream(".", _pipeIdentifier.PipeName, PipeDirection.InOut, 
							PipeOptions.None))
						{
							try
							{
								client.Connect(200);
							}
							catch
							{
							}
						}
					}
				}
			}
		}

		void SpawnWorkerThreadIfNeeded()
		{
			lock (this.locker)
			{
				// A thread is started only when no worker is idle, so Start and each accepted
				// connection leave at least one listener.
				if (this._countOfWorkerPipes == 0)
				{
					var t = new Thread(this.PipeWorker);
					t.Name = nameof(PipeWorker);
					t.IsBackground = true;
					_threads.Add(t);
					t.Start();
				}
			}
		}

		TResult SafeExecuteReceivedCommand(TCommand command)
		{
			// The handler gets a null sender and fills e.Result; with no subscriber, the failed
			// result is returned.
			if (IpcCommandReceived != null)
			{
				var e = new IpcCommandEventArgs<TCommand, TResult>(command);
				this.IpcCommandReceived(null, e);
				return e.Result;
			}

			return _ipcAdapter.GetFailedResult();
		}
	}
}
