/*
 * Holds the criteria for selecting reviews and comments: the constructors store the given
 * statuses, roles and flags, and only getters expose them afterwards, because every setter is
 * private and is called only from a constructor. The single-value constructors wrap their value in
 * a one-element array and pass it to the array constructors.
 */
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Common;

internal sealed class ReviewFilter
{
	private ReviewStatus[] statuses;

	private ReviewerStatus[] reviewerStatuses;

	private ReviewRole[] rolesFilter;

	private bool allReviewers;

	private DataFilterType filterType;

	/// <summary>
	/// A null reviewerStatus yields a null reviewer-status array, not an empty one; a non-null
	/// value becomes a one-element array.
	/// </summary>
	public ReviewFilter(DataFilterType filterType, ReviewStatus status, ReviewerStatus? reviewerStatus, bool allReviewers, params ReviewRole[] rolesFilter)
		: this(filterType, new ReviewStatus[1] { status }, (!reviewerStatus.HasValue ? null : new ReviewerStatus[1] { reviewerStatus.Value }), allReviewers, rolesFilter)
	{
	}

	/// <summary>
	/// Arrays are stored by reference as given; with no roles passed, rolesFilter is an empty
	/// array, and an explicit null stays null.
	/// </summary>
	public ReviewFilter(DataFilterType filterType, ReviewStatus[] statuses, ReviewerStatus[] reviewerStatuses, bool allReviewers, params ReviewRole[] rolesFilter)
	{
		SetReviewStatuses(statuses);
		SetRoles(rolesFilter);
		SetReviewerStatuses(reviewerStatuses);
		SetIncludeAll(allReviewers);
		SetFilterType(filterType);
	}

	/// <summary>
	/// Returns the stored array itself, so a caller's edits to its elements show in later reads.
	/// </summary>
	public ReviewStatus[] GetReviewStatuses()
	{
		return statuses;
	}

	private void SetReviewStatuses(ReviewStatus[] value)
	{
		statuses = value;
	}

	public ReviewerStatus[] GetReviewerStatuses()
	{
		return reviewerStatuses;
	}

	private void SetReviewerStatuses(ReviewerStatus[] value)
	{
		reviewerStatuses = value;
	}

	public ReviewRole[] GetRoles()
	{
		return rolesFilter;
	}

	private void SetRoles(ReviewRole[] value)
	{
		rolesFilter = value;
	}

	public bool GetIncludeAll()
	{
		return allReviewers;
	}

	private void SetIncludeAll(bool value)
	{
		allReviewers = value;
	}

	public DataFilterType GetFilterType()
	{
		return filterType;
	}

	private void SetFilterType(DataFilterType value)
	{
		filterType = value;
	}
}

internal sealed class CommentFilter
{
	private CommentStatus[] statuses;

	private CommentRole[] rolesFilter;

	/// <summary>
	/// Wraps the single status as a one-element array.
	/// </summary>
	public CommentFilter(CommentStatus filterType, params CommentRole[] rolesFilter)
		: this(new CommentStatus[1] { filterType }, rolesFilter)
	{
	}

	public CommentFilter(CommentStatus[] statuses, params CommentRole[] rolesFilter)
	{
		SetCommentStatuses(statuses);
		SetCommentRoles(rolesFilter);
	}

	public CommentStatus[] GetCommentStatuses()
	{
		return statuses;
	}

	private void SetCommentStatuses(CommentStatus[] value)
	{
		statuses = value;
	}

	public CommentRole[] GetCommentRoles()
	{
		return rolesFilter;
	}

	private void SetCommentRoles(CommentRole[] value)
	{
		rolesFilter = value;
	}
}
