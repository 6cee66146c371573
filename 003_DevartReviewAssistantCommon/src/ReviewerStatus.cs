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
		ResponseRequired = 3,

		// Other names callers use for the same statuses (the stored value is the one above).

		[Description("Pending")]
		NotReviewed = Pending,

		[Description("Pending")]
		New = Pending,

		[Description("Pending")]
		NeedsReview = Pending,

		[Description("Pending")]
		Unresolved = Pending,

		[Description("Pending")]
		Unknown = Pending,

		[Description("Pending")]
		Undecided = Pending,

		[Description("Pending")]
		NeedApprove = Pending,

		[Description("Pending")]
		Preparing = Pending,

		[Description("Rework Needed")]
		Rejected = ReworkNeeded,

		[Description("Rework Needed")]
		Rework = ReworkNeeded,

		[Description("Rework Needed")]
		NotApproved = ReworkNeeded,

		[Description("Rework Needed")]
		Discarded = ReworkNeeded,

		// ReviewStatusConverter pairs it with ReviewStatus.InProgress (= ReworkNeeded).
		[Description("Rework Needed")]
		Completed = ReworkNeeded,

		// ReviewFilters' "finished as reviewer" set: Reviewed (accepted) or this one (rework asked).
		[Description("Rework Needed")]
		RecommendedForApprove = ReworkNeeded,

		[Description("Accepted")]
		Approved = Accepted,

		[Description("Accepted")]
		Reviewed = Accepted,

		[Description("Accepted")]
		AccordedOrClosed = Accepted,

		[Description("Accepted")]
		Accordanced = Accepted,

		[Description("Accepted")]
		AccordanceComplete = Accepted,

		[Description("Accepted")]
		Agreed = Accepted,

		[Description("Accepted")]
		LGTM = Accepted,

		[Description("Response Required")]
		Deferred = ResponseRequired
	}
}
