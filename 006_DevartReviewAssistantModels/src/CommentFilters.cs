/*
 * Maps each DataFilterType to the comment filters that define it, each filter being a set of
 * statuses and a set of roles. A null status set means any status, and a null role set means no
 * role restriction. The static constructor fills the map once. IsCommentMatched and GetStatuses
 * only read it, and every type here is registered with a single filter.
 */
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
	public static class CommentFilters
	{
		/// <summary>
		/// Open or Fixed comments where the user is creator, reviewer or moderator.
		/// </summary>
		private static readonly CommentFilter MyReviewsFilter = new CommentFilter
			(
				new []
				{
					CommentStatus.Open, CommentStatus.Fixed
				},
				new []
				{
					CommentRole.Creator, CommentRole.Reviewer, CommentRole.Moderator
				}
			);

		private static readonly CommentFilter MyToReworkFilter = new CommentFilter
			(
				CommentStatus.Open,
				new []
				{
					CommentRole.Reviewer
				}
			);

		private static readonly CommentFilter MyToSummarizeFilter = new CommentFilter
			(
				CommentStatus.Fixed,
				new []
				{
					CommentRole.Creator
				}
			);

		private static readonly CommentFilter MyCompletedFilter = new CommentFilter
			(
				CommentStatus.Fixed,
				new[]
				{
					CommentRole.Reviewer
				}
			);

		private static readonly CommentFilter MyClosedFilter = new CommentFilter
			(
				CommentStatus.Closed,
				new[]
				{
					CommentRole.Creator, CommentRole.Reviewer, CommentRole.Moderator
				}
			);

		private static readonly CommentFilter AllReviewsFilter = new CommentFilter
			(
				new[]
				{
					CommentStatus.Open, CommentStatus.Fixed
				},
				null
			);

		/// <summary>
		/// Built exactly like AllClosedFilter, so these methods treat RecentlyClosed and AllClosed
		/// the same.
		/// </summary>
		private static readonly CommentFilter RecentlyClosedFilter = new CommentFilter
			(
				CommentStatus.Closed,
				null
			);

		private static readonly CommentFilter AllClosedFilter = new CommentFilter
			(
				CommentStatus.Closed,
				null
			);

		private static readonly Dictionary<DataFilterType, CommentFilter[]> FiltersDictionary = new Dictionary<DataFilterType, CommentFilter[]>();

		/// <summary>
		/// Dictionary.Add throws on a repeated key, so each filter type can be registered only
		/// once.
		/// </summary>
		static CommentFilters()
		{
			AddFilter(DataFilterType.MyReviews, MyReviewsFilter);
			AddFilter(DataFilterType.MyToRework, MyToReworkFilter);
			AddFilter(DataFilterType.MyToSummarize, MyToSummarizeFilter);
			AddFilter(DataFilterType.MyCompleted, MyCompletedFilter);
			AddFilter(DataFilterType.AllReviews, AllReviewsFilter);
			AddFilter(DataFilterType.RecentlyClosed, RecentlyClosedFilter);
			AddFilter(DataFilterType.MyClosed, MyClosedFilter);
			AddFilter(DataFilterType.AllClosed, AllClosedFilter);
		}

		/// <summary>
		/// Checks the status only, and the first filter that accepts it wins. needRoleCheck tells
		/// the caller whether that filter also restricts roles. For example, MyToRework with Open
		/// returns true with needRoleCheck true, while Fixed returns false. An unregistered type
		/// returns false.
		/// </summary>
		public static bool IsCommentMatched(DataFilterType filterType, CommentStatus commentStatus, out bool needRoleCheck)
		{
			needRoleCheck = false;
			CommentFilter[] filters;
			if (FiltersDictionary.TryGetValue(filterType, out filters))
			{
				foreach (var filter in filters)
				{
					if (filter.GetCommentStatuses() == null || System.Array.IndexOf(filter.GetCommentStatuses(), commentStatus) >= 0)
					{
						needRoleCheck = filter.GetCommentRoles() != null;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns null, meaning any status, as soon as a filter has no status set. Otherwise it
		/// returns the union of the filters' statuses, sorted in enum order without duplicates. An
		/// unregistered type gives an empty list.
		/// </summary>
		public static List<CommentStatus> GetStatuses(DataFilterType filterType)
		{
			var statuses = new List<CommentStatus>();
			CommentFilter[] filters;
			if (FiltersDictionary.TryGetValue(filterType, out filters))
			{
				foreach (var filter in filters)
				{
					if (filter.GetCommentStatuses() == null)
					{
						return null;
					}
					else
					{
						statuses.AddRange(filter.GetCommentStatuses());
					}
				}
			}

			statuses = statuses.OrderBy(e => e).Distinct().ToList();

			return statuses;
		}

		/// <summary>
		/// For example, MyCompleted with Fixed matches roles [Reviewer] but not [Creator]. A filter
		/// without a status set matches whatever the roles are.
		/// </summary>
		public static bool IsCommentMatched(DataFilterType filterType, CommentStatus commentStatus, IEnumerable<CommentRole> commentRoles)
		{
			CommentFilter[] filters;
			if (FiltersDictionary.TryGetValue(filterType, out filters))
			{
				foreach (var filter in filters)
				{
					if (filter.GetCommentStatuses() == null)
					{
						return true;
					}
					if (System.Array.IndexOf(filter.GetCommentStatuses(), commentStatus) >= 0 && IsUserAnyRole(commentRoles, filter.GetCommentRoles()))
					{
						return true;
					}
				}
			}
			return false;
		}

		#region Private

		private static void AddFilter(DataFilterType filterType, params CommentFilter[] filters)
		{
			FiltersDictionary.Add(filterType, filters);
		}

		/// <summary>
		/// A null or empty role list means no restriction. If the filter does restrict roles, a
		/// null list of the user's roles never matches.
		/// </summary>
		private static bool IsUserAnyRole(IEnumerable<CommentRole> commentRoles, CommentRole[] roles)
		{
			if (roles == null || roles.Length == 0)
			{
				return true;
			}

			if (commentRoles != null)
			{
				foreach (var role in commentRoles)
				{
					if (System.Array.IndexOf(roles, role) >= 0)
					{
						return true;
					}
				}
			}

			return false;
		}

		#endregion
	}
}
