/*
 * Command kinds and result codes for inter-process messages; Unknown and Success are the zero
 * defaults.
 */
namespace Devart.ReviewAssistant.Common
{
	public enum IpcCommandType
	{
		Unknown,
		Ping,
		OpenUri,
		ReviewReadState,
		CommentReadState,
		FileItemReadState,
		HideClipboardLink,
		Activate,
	}

	public enum IpcResult
	{
		Success,
		NotSupported,
		Timeout,
		Error,
	}
}
