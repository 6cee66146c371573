/*
 * Comparison helpers for sorting reviews by review status and by the current user's reviewer
 * status; both return negative, zero or positive like a Comparison delegate.
 */
using System;

namespace Devart.ReviewAssistant.Common
{
	public static class ReviewSortHelper
	{
		/// <summary>
		/// Orders ReworkNeeded, ResponseRequired, Pending, Accepted, Closed; for example (Pending,
		/// Accepted) returns -1, while (Accepted, Pending) falls through every test to 1.
		/// </summary>
		public static int CompareReviewStatuses(ReviewStatus statusA, ReviewStatus statusB)
		{
			if (statusA == statusB)
			{
				return 0;
			}

			if (statusA == ReviewStatus.ReworkNeeded)
			{
				return -1;
			}

			if (statusA == ReviewStatus.ResponseRequired && statusB != ReviewStatus.ReworkNeeded)
			{
				return -1;
			}

			if (statusA == ReviewStatus.Pending && statusB != ReviewStatus.ReworkNeeded && statusB != ReviewStatus.ResponseRequired)
			{
				return -1;
			}

			if (statusA == ReviewStatus.Accepted && statusB == ReviewStatus.Closed)
			{
				return -1;
			}

			return 1;
		}

		public static int CompareReviewerStatuses(ReviewerStatus? myReviewerStatus, ReviewerStatus? otherMyReviewerStatus)
		{
			int compareResult;
			var canAcceptA = myReviewerStatus == ReviewerStatus.Pending;
			var canAcceptB = otherMyReviewerStatus == ReviewerStatus.Pending;
			// Arguments are swapped so a Pending status sorts first: A Pending and B not gives
			// false.CompareTo(true), which is -1.
			compareResult = canAcceptB.CompareTo(canAcceptA);

			if (compareResult != 0)
			{
				return compareResult;
			}

			var needActionA = myReviewerStatus.HasValue;
			var needActionB = otherMyReviewerStatus.HasValue;
			// With equal pending state, a missing status sorts before any set one, since
			// true.CompareTo(false) is 1.
			compareResult = needActionA.CompareTo(needActionB);

			return compareResult;
		}
	}
}
