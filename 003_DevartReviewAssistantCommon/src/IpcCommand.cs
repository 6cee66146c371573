using System;
using System.IO;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// A command that one Review Assistant process sends to another over a pipe (see IpcService).
	/// On the pipe a command is its IpcCommandType as an Int32 followed by its own fields.
	/// </summary>
	public abstract class IpcCommand
	{
		public abstract IpcCommandType CommandType { get; }

		internal virtual void WriteData(BinaryWriter writer)
		{
		}

		internal void Write(BinaryWriter writer)
		{
			writer.Write((int)CommandType);
			WriteData(writer);
		}

		internal static IpcCommand Read(BinaryReader reader)
		{
			var type = (IpcCommandType)reader.ReadInt32();
			switch (type)
			{
				case IpcCommandType.Ping:
					return new IpcPingCommand();
				case IpcCommandType.Activate:
					return new IpcActivateCommand();
				case IpcCommandType.HideClipboardLink:
					return new IpcHideClipboardLinkCommand();
				case IpcCommandType.OpenUri:
					return new IpcOpenUriCommand(new Uri(reader.ReadString(), UriKind.RelativeOrAbsolute));
				case IpcCommandType.ReviewReadState:
					return new IpcReviewReadStateCommand(ReadGuid(reader), reader.ReadBoolean(), ReadDateTime(reader), (ReadState)reader.ReadInt32());
				case IpcCommandType.CommentReadState:
					return new IpcCommentReadStateCommand(ReadGuid(reader), reader.ReadBoolean(), ReadDateTime(reader), ReadDateTime(reader), (ReadState)reader.ReadInt32());
				case IpcCommandType.FileItemReadState:
					return new IpcFileItemReadStateCommand(ReadGuid(reader), reader.ReadInt32(), reader.ReadBoolean(), reader.ReadInt32(), reader.ReadInt32());
				default:
					throw new InvalidDataException("Unknown IPC command type " + type);
			}
		}

		internal static void WriteGuid(BinaryWriter writer, Guid value)
		{
			writer.Write(value.ToByteArray());
		}

		internal static void WriteDateTime(BinaryWriter writer, DateTime value)
		{
			writer.Write(value.ToBinary());
		}

		private static Guid ReadGuid(BinaryReader reader)
		{
			return new Guid(reader.ReadBytes(16));
		}

		private static DateTime ReadDateTime(BinaryReader reader)
		{
			return DateTime.FromBinary(reader.ReadInt64());
		}
	}
}
