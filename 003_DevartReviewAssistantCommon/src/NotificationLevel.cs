using System.ComponentModel;

namespace Devart.ReviewAssistant.Common
{
	public enum NotificationLevel
	{
		[Description("No notifications")]
		None = 0,

		[Description("All events")]
		AllEvents = 1,

		[Description("Only when I'm involved")]
		OnlyUserIsInvolved = 2,

		// Other names callers use for the same levels (the stored value is the one above).

		[Description("No notifications")]
		Off = None,

		[Description("No notifications")]
		Never = None,

		[Description("All events")]
		All = AllEvents,

		[Description("All events")]
		EntireProject = AllEvents,

		[Description("All events")]
		Everyday = AllEvents,

		[Description("Only when I'm involved")]
		OnlyMe = OnlyUserIsInvolved,

		[Description("Only when I'm involved")]
		OnlyOwnElements = OnlyUserIsInvolved,

		[Description("Only when I'm involved")]
		OnMyReview = OnlyUserIsInvolved,

		[Description("Only when I'm involved")]
		OnComment = OnlyUserIsInvolved,

		[Description("Only when I'm involved")]
		Weekly = OnlyUserIsInvolved
	}
}
