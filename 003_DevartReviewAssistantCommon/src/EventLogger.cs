using System;
using System.Diagnostics;
using Devart.Common;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// Writes the entries of the Review Assistant programs to the Application event log, and to the trace listeners.
	/// </summary>
	public static class EventLogger
	{
		private const string Source = "Review Assistant";

		public static void WriteEntry(string message)
		{
			WriteEntry(message, EventLogEntryType.Information);
		}

		public static void WriteEntry(string message, Exception exception)
		{
			WriteEntry(message, null, exception);
		}

		public static void WriteEntry(string message, string details, Exception exception)
		{
			string text = message;
			if (!string.IsNullOrEmpty(details))
				text += Environment.NewLine + details;
			if (exception != null)
				text += Environment.NewLine + exception.GetExceptionInfo();
			WriteEntry(text, exception != null ? EventLogEntryType.Error : EventLogEntryType.Warning);
		}

		public static void WriteEntry(string message, EventLogEntryType type)
		{
			Trace.WriteLine(message, type.ToString());
			try
			{
				EventLog.WriteEntry(Source, message, type);
			}
			catch (Exception)
			{
				// The event log is not available (no rights to register the source, or no event log at all): the trace keeps the entry.
			}
		}
	}
}
