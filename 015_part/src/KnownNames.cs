namespace Devart.ReviewAssistant.Common
{
	internal static class KnownNames
	{
		// The name of the mutex that lets one handler at a time pass a command to the client.
		public const string AppProcessName = "RassHandler";
	}
}
