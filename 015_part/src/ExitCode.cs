namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// The exit codes of the URI handler.
	/// </summary>
	internal enum ExitCode
	{
		// The command reached the client, which handled it.
		Ok = 0,
		// Not one argument, or not a link.
		UsageError,
		// The user cancelled the wait for another handler.
		OpCanceled,
		// No client listens (or none answered in time).
		NoProcess,
		// The client was reached but the command failed.
		FailedIpc,
	}
}
