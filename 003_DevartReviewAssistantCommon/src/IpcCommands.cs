using System;
using System.IO;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// Asks whether a listener is alive; the pipe server answers it itself.
	/// </summary>
	public sealed class IpcPingCommand : IpcCommand
	{
		public override IpcCommandType CommandType
		{
			get { return IpcCommandType.Ping; }
		}
	}

	/// <summary>
	/// Brings the client forward (the URI handler's activate word).
	/// </summary>
	public sealed class IpcActivateCommand : IpcCommand
	{
		public override IpcCommandType CommandType
		{
			get { return IpcCommandType.Activate; }
		}
	}

	/// <summary>
	/// Tells the other clients to hide the review link offered from the clipboard.
	/// </summary>
	public sealed class IpcHideClipboardLinkCommand : IpcCommand
	{
		public override IpcCommandType CommandType
		{
			get { return IpcCommandType.HideClipboardLink; }
		}
	}

	/// <summary>
	/// Opens a review link in the client.
	/// </summary>
	public sealed class IpcOpenUriCommand : IpcCommand
	{
		public IpcOpenUriCommand(Uri uri)
		{
			Uri = uri;
		}

		public override IpcCommandType CommandType
		{
			get { return IpcCommandType.OpenUri; }
		}

		public Uri Uri { get; private set; }

		internal override void WriteData(BinaryWriter writer)
		{
			writer.Write(Uri.OriginalString);
		}
	}

	/// <summary>
	/// The read state of a review changed in another client.
	/// </summary>
	public sealed class IpcReviewReadStateCommand : IpcCommand
	{
		public IpcReviewReadStateCommand(Guid reviewId, bool isSet, DateTime stamp, ReadState readState)
		{
			ReviewId = reviewId;
			IsSet = isSet;
			Stamp = stamp;
			ReadState = readState;
		}

		public override IpcCommandType CommandType
		{
			get { return IpcCommandType.ReviewReadState; }
		}

		public Guid ReviewId { get; private set; }

		public bool IsSet { get; private set; }

		public DateTime Stamp { get; private set; }

		public ReadState ReadState { get; private set; }

		internal override void WriteData(BinaryWriter writer)
		{
			WriteGuid(writer, ReviewId);
			writer.Write(IsSet);
			WriteDateTime(writer, Stamp);
			writer.Write((int)ReadState);
		}
	}

	/// <summary>
	/// The read state of a comment changed in another client; Date1 and Date2 are its posted and edited dates.
	/// </summary>
	public sealed class IpcCommentReadStateCommand : IpcCommand
	{
		public IpcCommentReadStateCommand(Guid commentId, bool isSet, DateTime date1, DateTime date2, ReadState readState)
		{
			CommentId = commentId;
			IsSet = isSet;
			Date1 = date1;
			Date2 = date2;
			ReadState = readState;
		}

		public override IpcCommandType CommandType
		{
			get { return IpcCommandType.CommentReadState; }
		}

		public Guid CommentId { get; private set; }

		public bool IsSet { get; private set; }

		public DateTime Date1 { get; private set; }

		public DateTime Date2 { get; private set; }

		public ReadState ReadState { get; private set; }

		internal override void WriteData(BinaryWriter writer)
		{
			WriteGuid(writer, CommentId);
			writer.Write(IsSet);
			WriteDateTime(writer, Date1);
			WriteDateTime(writer, Date2);
			writer.Write((int)ReadState);
		}
	}

	/// <summary>
	/// The read state of a file of a review repository changed in another client.
	/// </summary>
	public sealed class IpcFileItemReadStateCommand : IpcCommand
	{
		public IpcFileItemReadStateCommand(Guid reviewRepositoryId, int relativePathHash, bool isSet, int editionNo, int revisionHash)
		{
			ReviewRepositoryId = reviewRepositoryId;
			RelativePathHash = relativePathHash;
			IsSet = isSet;
			EditionNo = editionNo;
			RevisionHash = revisionHash;
		}

		public override IpcCommandType CommandType
		{
			get { return IpcCommandType.FileItemReadState; }
		}

		public Guid ReviewRepositoryId { get; private set; }

		public int RelativePathHash { get; private set; }

		public bool IsSet { get; private set; }

		public int EditionNo { get; private set; }

		public int RevisionHash { get; private set; }

		internal override void WriteData(BinaryWriter writer)
		{
			WriteGuid(writer, ReviewRepositoryId);
			writer.Write(RelativePathHash);
			writer.Write(IsSet);
			writer.Write(EditionNo);
			writer.Write(RevisionHash);
		}
	}
}
