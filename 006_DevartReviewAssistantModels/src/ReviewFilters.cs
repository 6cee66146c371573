/*
 * Maps combinations of review status, the user's roles and reviewer status to list categories
 * named by DataFilterType. A static constructor builds a fixed set of ReviewFilter objects, keeps
 * them in one ordered list and groups them by filter type, so one type can hold several filters.
 * Lookups either search the ordered list for the first matching filter or check only the filters
 * of one type. In every match, a null status, reviewer-status or role set on a filter means that
 * criterion is not checked.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Common;
using System.Linq;

namespace Devart.ReviewAssistant.Models {
  public static class ReviewFilters {
    private static readonly ReviewFilter AuthoredByMeFilter;
    private static readonly Dictionary<DataFilterType, List<ReviewFilter>> FiltersByType;
    private static readonly List<ReviewFilter> AllFilters;
    private static readonly ReviewFilter ModeratedByMeFilter;
    private static readonly ReviewFilter MyCompletedAsAssigneeFilter;
    private static readonly ReviewFilter MyClosedFilter;
    private static readonly ReviewFilter MyReviewsFilter;
    private static readonly ReviewFilter MyCompletedAsReviewerFilter;
    private static readonly ReviewFilter MyToReviewFilter;
    private static readonly ReviewFilter MyToReviewAsWatcherFilter;
    private static readonly ReviewFilter MyResponseRequiredFilter;
    private static readonly ReviewFilter MyToReworkFilter;
    private static readonly ReviewFilter MyToSummarizeFilter;
    private static readonly ReviewFilter ReviewedByMeFilter;
    private static ReviewFilter AllClosedFilter;
    private static ReviewFilter AllReviewsFilter;
    private static ReviewFilter RecentlyClosedFilter;

    static ReviewFilters() {
      AuthoredByMeFilter = new ReviewFilter(DataFilterType.AuthoredByMe, null, null, false, ReviewRole.Assignee);
      ModeratedByMeFilter = new ReviewFilter(DataFilterType.ModeratedByMe, null, null, false, ReviewRole.Moderator);
      MyCompletedAsAssigneeFilter = new ReviewFilter(DataFilterType.MyCompleted, ReviewStatus.Accepted, null, true, ReviewRole.Assignee);
      MyClosedFilter = new ReviewFilter(DataFilterType.MyClosed, ReviewStatus.Closed, null, true, ReviewRole.Assignee, ReviewRole.Moderator, ReviewRole.Reviewer);
      MyReviewsFilter = new ReviewFilter(DataFilterType.MyReviews, new ReviewStatus[4] { ReviewStatus.Pending, ReviewStatus.Accepted, ReviewStatus.ReworkNeeded, ReviewStatus.ResponseRequired }, null, true, ReviewRole.Reviewer, ReviewRole.Moderator, ReviewRole.Assignee, ReviewRole.ImplicitWatcher, ReviewRole.Watcher);
      MyCompletedAsReviewerFilter = new ReviewFilter(DataFilterType.MyCompleted, new ReviewStatus[3] { ReviewStatus.Accepted, ReviewStatus.Pending, ReviewStatus.ReworkNeeded }, new ReviewerStatus[2] { ReviewerStatus.Accepted, ReviewerStatus.ReworkNeeded }, true, ReviewRole.Reviewer);
      MyToReviewFilter = new ReviewFilter(DataFilterType.MyToReview, new ReviewStatus[2] { ReviewStatus.Pending, ReviewStatus.ResponseRequired }, new ReviewerStatus[1] { ReviewerStatus.Pending }, true, ReviewRole.Reviewer, ReviewRole.ImplicitWatcher);
      MyToReviewAsWatcherFilter = new ReviewFilter(DataFilterType.MyToReview, ReviewStatus.Pending, null, false, ReviewRole.ImplicitWatcher);
      MyResponseRequiredFilter = new ReviewFilter(DataFilterType.MyResponseRequired, ReviewStatus.ResponseRequired, null, true, ReviewRole.Assignee);
      MyToReworkFilter = new ReviewFilter(DataFilterType.MyToRework, ReviewStatus.ReworkNeeded, null, true, ReviewRole.Assignee);
      MyToSummarizeFilter = new ReviewFilter(DataFilterType.MyToSummarize, ReviewStatus.Accepted, null, true, ReviewRole.Moderator);
      ReviewedByMeFilter = new ReviewFilter(DataFilterType.ReviewedByMe, null, null, false, ReviewRole.Reviewer);
      AllClosedFilter = new ReviewFilter(DataFilterType.AllClosed, ReviewStatus.Closed, null, true, null);
      AllReviewsFilter = new ReviewFilter(DataFilterType.AllReviews, new ReviewStatus[4] { ReviewStatus.Pending, ReviewStatus.ResponseRequired, ReviewStatus.Accepted, ReviewStatus.ReworkNeeded }, null, true, null);
      RecentlyClosedFilter = new ReviewFilter(DataFilterType.RecentlyClosed, ReviewStatus.Closed, null, true, null);
      // The order of this list decides which filter wins in GetReviewFilterType, since that method
      // returns the first match.
      AllFilters = new List<ReviewFilter>() { MyToReviewFilter, MyToReviewAsWatcherFilter, MyToReworkFilter, MyResponseRequiredFilter, MyToSummarizeFilter, MyCompletedAsReviewerFilter, ReviewedByMeFilter, AuthoredByMeFilter, ModeratedByMeFilter, MyCompletedAsAssigneeFilter, RecentlyClosedFilter, MyClosedFilter, AllClosedFilter, MyReviewsFilter, AllReviewsFilter };

      FiltersByType = new Dictionary<DataFilterType, List<ReviewFilter>>();
      // Builds the type-to-filters map. Filters that share a type keep their list order within
      // their group.
      foreach (ReviewFilter filter in AllFilters)
        if (FiltersByType.ContainsKey(filter.GetFilterType()))
          FiltersByType[filter.GetFilterType()].Add(filter);
        else
          FiltersByType.Add(filter.GetFilterType(), new List<ReviewFilter>() { filter });
    }

    public static int GetMaxItems(DataFilterType filterType) {
      // RecentlyClosed is capped at 25 items, and every other type returns -1.
      return filterType == DataFilterType.RecentlyClosed ? 25 : -1;
    }

    public static DataFilterType GetReviewFilterType(ReviewStatus reviewStatus, IEnumerable<ReviewRole> reviewRoles, ReviewerStatus? reviewerStatus, bool includeVisibleOnly, DataFilterType defaultFiltertype = DataFilterType.MyReviews) {
      // Walks AllFilters in list order and tests each filter with IsMatched against the given
      // status, roles and reviewer status.
      foreach (ReviewFilter filter in AllFilters)
        if (IsMatched(filter, reviewStatus, reviewRoles, reviewerStatus)) {
          // With includeVisibleOnly false, any match returns. With it true, a matching filter
          // whose GetIncludeAll is false is skipped and the search goes on to later filters.
          if (!includeVisibleOnly || filter.GetIncludeAll())
            return filter.GetFilterType();
        }
      // Reached when no filter qualifies, including when roles is null and every remaining filter
      // requires a role.
      return defaultFiltertype;
    }

    public static List<ReviewStatus> GetStatuses(DataFilterType filterType) {
      List<ReviewStatus> statuses = new List<ReviewStatus>();
      List<ReviewFilter> filters;
      // An unknown type leaves the list empty, so the method returns an empty list, not null.
      if (FiltersByType.TryGetValue(filterType, out filters))
        foreach (ReviewFilter filter in filters) {
          // A filter with no status restriction makes the whole type unrestricted, so null is
          // returned even if other filters of the type listed statuses.
          if (filter.GetReviewStatuses() == null)
            return null;
          statuses.AddRange(filter.GetReviewStatuses());
        }
      // Sorted by enum value and de-duplicated. If two filters of one type both list Accepted, it
      // appears once.
      statuses = statuses.OrderBy(e => e).Distinct().ToList();
      return statuses;
    }

    public static bool IsReviewMatched(DataFilterType filterType, ReviewStatus reviewStatus, out bool needRoleCheck) {
      // Set before the search, so a false return, including one for an unknown type, always leaves
      // it false.
      needRoleCheck = false;
      List<ReviewFilter> filters;
      if (FiltersByType.TryGetValue(filterType, out filters))
        foreach (ReviewFilter filter in filters)
          if (filter.GetReviewStatuses() == null || Array.IndexOf(filter.GetReviewStatuses(), reviewStatus) >= 0) {
            // True tells the caller that status alone is not enough and roles or reviewer status
            // must still be checked with the other overload.
            needRoleCheck = filter.GetRoles() != null || filter.GetReviewerStatuses() != null;
            return true;
          }
      return false;
    }

    public static bool IsReviewMatched(DataFilterType filterType, ReviewStatus reviewStatus, IEnumerable<ReviewRole> reviewRoles, ReviewerStatus? reviewerStatus) {
      List<ReviewFilter> filters;
      if (FiltersByType.TryGetValue(filterType, out filters))
        foreach (ReviewFilter filter in filters)
          if (IsMatched(filter, reviewStatus, reviewRoles, reviewerStatus))
            return true;
      return false;
    }

    private static bool HasAnyRole(IEnumerable<ReviewRole> roles, ReviewRole[] filterRoles) {
      // Null or empty roles never match, so a filter that restricts roles rejects a caller with no
      // roles.
      if (roles != null)
        foreach (ReviewRole role in roles)
          if (Array.IndexOf(filterRoles, role) >= 0)
            return true;
      return false;
    }

    private static bool IsMatched(ReviewFilter filter, ReviewStatus reviewStatus, IEnumerable<ReviewRole> roles, ReviewerStatus? reviewerStatus) {
      // All three criteria must hold. Because && binds tighter than ||, the reviewer clause means
      // no restriction, or a non-null reviewerStatus found in the list. For example, a filter
      // allowing Accepted and ReworkNeeded rejects a null reviewerStatus.
      return (filter.GetReviewStatuses() == null || Array.IndexOf(filter.GetReviewStatuses(), reviewStatus) >= 0) &&
            (filter.GetReviewerStatuses() == null || reviewerStatus != null && Array.IndexOf(filter.GetReviewerStatuses(), reviewerStatus.Value) >= 0) &&
            (filter.GetRoles() == null || HasAnyRole(roles, filter.GetRoles()));
    }
  }
}
