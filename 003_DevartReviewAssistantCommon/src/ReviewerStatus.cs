using System.ComponentModel;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// A reviewer's own status in a review (stored in Reviewers.Status).
	/// </summary>
	public enum ReviewerStatus
	{
		[Description("Pending")]
		Pending = 0,

		[Description("Rework Needed")]
		ReworkNeeded = 1,

		[Description("Accepted")]
		Accepted = 2,

		[Description("Response Required")]
		ResponseRequired = 3
	}
}
