/*
 * Review states with display labels; the numeric values do not follow the order ReviewSortHelper
 * sorts them in.
 */
using System.ComponentModel;

namespace Devart.ReviewAssistant.Common
{
	public enum ReviewStatus
	{
		[Description("Pending")]
		Pending = 0,

		[Description("Rework Needed")]
		ReworkNeeded = 1,

		[Description("Accepted")]
		Accepted = 2,

		[Description("Closed")]
		Closed = 3,

		[Description("Response Required")]
		ResponseRequired = 4
	}
}
