using System;
using System.Diagnostics;

namespace Devart.ReviewAssistant
{
	public static class Tracer
	{
		private static readonly TraceSwitch reviewAssistantSwitch;

		static Tracer()
		{
			try
			{
				reviewAssistantSwitch = new TraceSwitch(StringResolver.GetString(1489245954), "ReviewAssistant Trace Switch");

				if (reviewAssistantSwitch.Level == TraceLevel.Off)
				{
					Trace.Listeners.Clear();
				}
				else
				{
					Trace.AutoFlush = true;
				}
			}
			catch
			{
				// Don't let an exception in the static constructor percolate out.
			}
		}

		[Conditional("TRACE")]
		public static void WriteLine(string message)
		{
			Trace.WriteLine(message);
		}

		[Conditional("TRACE")]
		public static void WriteException(Exception e)
		{
			// Making this conditional on TraceError isn't really necessary. Trace.WriteLines etc use listeners' TraceOutputOptions to decide 
			// whether any information will be written.
			// However, if a lot of computation or string processing goes into making or building up the arguments for a Trace call,
			// that is worth controlling. Just because you specify TraceOutputOptions.Stack does not mean you want 
			// it to cause additional computations.
			if (reviewAssistantSwitch.TraceError)
			{
				if (e == null)
				{
					Trace.WriteLine("No exception.");
					return;
				}

				int saveIndentLevel = Trace.IndentLevel;

				while (e != null)
				{
					Trace.WriteLine("----------------------------------");
					Trace.Indent();

					Trace.WriteLine("Exception Type: " + e.GetType().ToString());
					Trace.WriteLine("    Message:   " + e.Message);
					Trace.WriteLine("    Source:    " + e.Source);
					Trace.WriteLine("    Stack trace:");

					Trace.Indent();
					if (e.StackTrace != null)
					{
						foreach (string frame in e.StackTrace.Split('\n'))
						{
							Trace.WriteLine(frame.TrimStart());
						}
					}

					Trace.Indent();
					Trace.Indent();
					e = e.InnerException;
				}

				Trace.IndentLevel = saveIndentLevel;
			}
		}

		public static void Close()
		{
			Trace.Close();
		}
	}
}
