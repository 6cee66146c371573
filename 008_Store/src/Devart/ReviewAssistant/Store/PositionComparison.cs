/*
 * Orders pairs of an unsaved flag and a position. Positions whose revision (null read as empty)
 * equals the given one come first. When that revision is non-empty, flagged pairs come before
 * unflagged ones. Remaining ties go to the newest RowInfo.Modified first.
 */
using System;
using System.Collections.Generic;

using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
	public class PositionComparison : IComparer<Tuple<bool, CommentPosition>>
	{
		private readonly string revisionOnTop;

		public PositionComparison(string revisionId)
		{
			revisionOnTop = revisionId ?? String.Empty;
		}

		public int Compare(Tuple<bool, CommentPosition> x, Tuple<bool, CommentPosition> y)
		{
			int cmp = ((y.Item2.Revision ?? String.Empty) == revisionOnTop).CompareTo(
				(x.Item2.Revision ?? String.Empty) == revisionOnTop);
			if (cmp == 0 && !String.IsNullOrEmpty(revisionOnTop))
				cmp = (y.Item1.CompareTo(x.Item1));
			if (cmp == 0)
				cmp = y.Item2.RowInfo.Modified.CompareTo(x.Item2.RowInfo.Modified);

			return cmp;
		}
	}
}
