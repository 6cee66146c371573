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
		ResponseRequired = 4,

		// Other names callers use for the same statuses (the stored value is the one above).

		[Description("Pending")]
		Started = Pending,

		[Description("Pending")]
		New = Pending,

		[Description("Pending")]
		Assigned = Pending,

		[Description("Pending")]
		Requested = Pending,

		[Description("Pending")]
		Open = Pending,

		[Description("Pending")]
		Opened = Pending,

		[Description("Pending")]
		InReview = Pending,

		[Description("Pending")]
		Draft = Pending,

		[Description("Pending")]
		Preparing = Pending,

		[Description("Pending")]
		NewEdition = Pending,

		[Description("Pending")]
		Active = Pending,

		[Description("Rework Needed")]
		InProgress = ReworkNeeded,

		[Description("Rework Needed")]
		Rework = ReworkNeeded,

		[Description("Rework Needed")]
		Reworking = ReworkNeeded,

		[Description("Rework Needed")]
		ChangesRequired = ReworkNeeded,

		[Description("Rework Needed")]
		Rejected = ReworkNeeded,

		[Description("Rework Needed")]
		ToFix = ReworkNeeded,

		[Description("Rework Needed")]
		Fix = ReworkNeeded,

		[Description("Rework Needed")]
		Revision = ReworkNeeded,

		// Accepted by the reviewers, not closed yet ("Finished Reviews" / "To Close").
		[Description("Accepted")]
		Completed = Accepted,

		[Description("Accepted")]
		PendingFinalization = Accepted,

		[Description("Accepted")]
		Accordanced = Accepted,

		[Description("Accepted")]
		Approved = Accepted,

		[Description("Accepted")]
		ResolutionProposed = Accepted,

		[Description("Accepted")]
		Finished = Accepted,

		[Description("Accepted")]
		Reviewed = Accepted,

		[Description("Accepted")]
		Checked = Accepted,

		[Description("Closed")]
		Done = Closed,

		[Description("Closed")]
		Archive = Closed,

		[Description("Closed")]
		ReadyForArchive = Closed,

		[Description("Closed")]
		Discarded = Closed,

		[Description("Response Required")]
		RequiredResponse = ResponseRequired,

		[Description("Response Required")]
		RequireResponse = ResponseRequired,

		[Description("Response Required")]
		WaitResponse = ResponseRequired,

		[Description("Response Required")]
		DiscussionOnModeratorOpinion = ResponseRequired
	}
}
