using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// What goes over the pipe in one call: the commands, written as their count (Int32) followed by each command.
	/// A value type, as the pipe server and client require of their command type.
	/// </summary>
	public struct IpcCommandContainer
	{
		private IpcCommand[] commands;

		public IpcCommandContainer(IpcCommand command)
		{
			commands = new[] { command };
		}

		public IList<IpcCommand> Commands
		{
			get { return commands ?? new IpcCommand[0]; }
		}

		internal void Serialize(Stream stream)
		{
			using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
			{
				writer.Write(Commands.Count);
				foreach (IpcCommand command in Commands)
				{
					command.Write(writer);
				}
			}
		}

		internal void Deserialize(Stream stream)
		{
			using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
			{
				commands = new IpcCommand[reader.ReadInt32()];
				for (int i = 0; i < commands.Length; i++)
				{
					commands[i] = IpcCommand.Read(reader);
				}
			}
		}
	}
}
