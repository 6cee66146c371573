/*
 * How many events a user is notified about, with display labels for each level.
 */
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
		OnlyUserIsInvolved = 2
	}
}
