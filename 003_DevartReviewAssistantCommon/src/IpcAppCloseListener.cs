using Devart.Common;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// Watches the main window of the process that listens for IPC commands: when the window is destroyed,
	/// IpcService stops listening. The base class does the work.
	/// </summary>
	internal sealed class IpcAppCloseListener : AppCloseListenerBase
	{
	}
}
