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
		Closed = 2,

		// Other names callers use for the same statuses (the stored value is the one above).

		[Description("Open")]
		Active = Open,

		[Description("Open")]
		Opened = Open,

		[Description("Open")]
		NotChecked = Open,

		[Description("Open")]
		New = Open,

		[Description("Fixed")]
		Decided = Fixed,

		[Description("Fixed")]
		Verified = Fixed,

		[Description("Fixed")]
		WontFix = Fixed,

		[Description("Closed")]
		Resolved = Closed,

		[Description("Closed")]
		Approved = Closed,

		[Description("Closed")]
		Ignored = Closed,

		[Description("Closed")]
		Deleted = Closed
	}

	[Flags]
	public enum CommentStatusWithDefect
	{
		Open = 0,
		Fixed = 1,
		Closed = 2,
		HasDefect = 1024,

		// Names of the combinations used by the comment status image converter.
		Normal = Open,
		NormalFixed = Fixed,
		NormalClosed = Closed,
		Defect = Open | HasDefect,
		DefectFixed = Fixed | HasDefect,
		DefectClosed = Closed | HasDefect,
	}
}
