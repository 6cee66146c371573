using System;
using System.ComponentModel;

namespace Devart.ReviewAssistant.Common
{
	public enum CommentStatus
	{
		[Description("Open")]
		Open = 0,

		[Description("Fixed")]
		Fixed = 1,

		[Description("Closed")]
		Closed = 2
	}

	[Flags]
	public enum CommentStatusWithDefect
	{
		Open = 0,
		Fixed = 1,
		Closed = 2,
		HasDefect = 1024,

		// Names of the combinations used by the comment status image converter.
		DefectFixed = Fixed | HasDefect,
		DefectClosed = Closed | HasDefect,
	}
}
