/*
 * Defines the review state machine as a fixed table of transitions and answers permission
 * questions against it. Each entry names a transition type, the roles allowed to perform it, the
 * review statuses it may start from, the target review and reviewer statuses, optional starting
 * reviewer statuses, and whether it is forced. Lookups scan the table in order and return the
 * first match. A role check passes when the caller holds any one of the listed roles. The
 * remaining Can* methods check roles only, except one comment check that also restricts the review
 * status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  /// <summary>
  /// Immutable after construction. StatusTo and ReviewerStatusTo may be null, and a null
  /// ReviewerStatusesFrom puts no limit on the starting reviewer status in CanDoTransition.
  /// </summary>
  public class ReviewTransition
  {
    /// <summary>
    /// Shorthand for entries with no starting reviewer status limit; it passes null for
    /// ReviewerStatusesFrom.
    /// </summary>
    public ReviewTransition(ReviewTransitionType transitionType, ReviewRole[] roles, ReviewStatus[] statusesFrom, 
      ReviewStatus? statusTo, ReviewerStatus? reviewerStatusTo, bool forcedTransition)
      : this(transitionType, roles, statusesFrom, statusTo, null, reviewerStatusTo, forcedTransition)
    {

    }

    public ReviewTransition(ReviewTransitionType transitionType, ReviewRole[] roles, ReviewStatus[] statusesFrom,
      ReviewStatus? statusTo, ReviewerStatus[] reviewerStatusesFrom, ReviewerStatus? reviewerStatusTo, bool forcedTransition)
    {
      TransitionType = transitionType;
      Roles = roles;
      StatusesFrom = statusesFrom;
      StatusTo = statusTo;
      ReviewerStatusesFrom = reviewerStatusesFrom;
      ReviewerStatusTo = reviewerStatusTo;
      ForcedTransition = forcedTransition;
    }

    public ReviewTransitionType TransitionType { get; private set; }
    public ReviewRole[] Roles { get; private set; }
    public ReviewStatus[] StatusesFrom { get; private set; }
    public ReviewStatus? StatusTo { get; private set; }
    public ReviewerStatus[] ReviewerStatusesFrom { get; private set; }
    public ReviewerStatus? ReviewerStatusTo { get; private set; }
    /// <summary>
    /// When true, CanDoTransition allows the step even if the reviewer already has
    /// ReviewerStatusTo.
    /// </summary>
    public bool ForcedTransition { get; private set; }
  }
  
  public static class ReviewWorkflow
  {
    /// <summary>
    /// Each transition type appears exactly once, so a lookup by type finds at most one entry.
    /// </summary>
    private static readonly ReviewTransition[] _reviewWorkflow = 
    {
      new ReviewTransition(ReviewTransitionType.Reopen, 
        new[] { ReviewRole.Moderator, ReviewRole.Assignee },
        new[] { ReviewStatus.ReworkNeeded, ReviewStatus.Accepted, ReviewStatus.Closed }, ReviewStatus.Pending,
        ReviewerStatus.Pending, true),
      new ReviewTransition(ReviewTransitionType.ReopenForAll, 
        new[] { ReviewRole.Moderator, ReviewRole.Assignee },
        new[] { ReviewStatus.ReworkNeeded, ReviewStatus.Accepted, ReviewStatus.Closed, ReviewStatus.Pending }, ReviewStatus.Pending,
        ReviewerStatus.Pending, true),
      new ReviewTransition(ReviewTransitionType.ReopenRequireResponse, 
        new[] {ReviewRole.Assignee},
        new[] { ReviewStatus.ResponseRequired }, ReviewStatus.Pending,
        new[] { ReviewerStatus.ResponseRequired }, ReviewerStatus.Pending, false),
      new ReviewTransition(ReviewTransitionType.ReopenForMe, 
        new[] { ReviewRole.Reviewer },
        new[] {ReviewStatus.ReworkNeeded, ReviewStatus.Accepted, ReviewStatus.Closed,
          ReviewStatus.ResponseRequired, ReviewStatus.Pending},
        ReviewStatus.Pending, 
        new[] { ReviewerStatus.Accepted, ReviewerStatus.ReworkNeeded, ReviewerStatus.ResponseRequired}, 
        ReviewerStatus.Pending, false),
      new ReviewTransition(ReviewTransitionType.Close, 
        new ReviewRole[1],
        new[] { ReviewStatus.Pending, ReviewStatus.ReworkNeeded, ReviewStatus.Accepted, ReviewStatus.ResponseRequired },
        ReviewStatus.Closed, null, true),
      new ReviewTransition(ReviewTransitionType.Complete,
        new[] { ReviewRole.Reviewer },
        new[] { ReviewStatus.Pending, ReviewStatus.ResponseRequired },
        null,
        new[] { ReviewerStatus.Pending },
        null, false)
    };

    public static ReviewTransition GetTransition(ReviewTransitionType transitionType)
    {
      // Null when the type is not in the table.
      return _reviewWorkflow.FirstOrDefault(e => e.TransitionType == transitionType);
    }

    public static ReviewTransition GetTransition(IEnumerable<ReviewRole> reviewRoles, ReviewStatus statusFrom, ReviewStatus statusTo)
    {
      // Example: roles {Reviewer} going from Accepted to Pending. The first three entries need
      // Moderator or Assignee and are skipped, so ReopenForMe is returned. Entries with a null
      // StatusTo, such as Complete, never match here.
      foreach (ReviewTransition e in _reviewWorkflow)
      {
        if (e.StatusTo == statusTo && IsIntersection(reviewRoles, e.Roles) && Array.IndexOf(e.StatusesFrom, statusFrom) >= 0)
          return e;
      }
      return null;
    }

    public static bool CanDoTransition(IEnumerable<ReviewRole> reviewRoles, ReviewStatus statusFrom, ReviewStatus statusTo)
    {
      return ReviewWorkflow.GetTransition(reviewRoles, statusFrom, statusTo) != null;
    }

    public static bool CanDoTransition(ReviewTransitionType transitionType, IEnumerable<ReviewRole> reviewRoles, ReviewStatus reviewStatus, ReviewerStatus? reviewerStatus)
    {
      // Passes no starting reviewer status, so that check is skipped.
      return ReviewWorkflow.CanDoTransition(transitionType, reviewRoles, reviewStatus, reviewerStatus, new ReviewerStatus?());
    }

    public static bool CanDoTransition(ReviewTransitionType transitionType, IEnumerable<ReviewRole> reviewRoles, ReviewStatus reviewStatus, ReviewerStatus? reviewerStatus, ReviewerStatus? reviewerStatusesFrom)
    {
      foreach (ReviewTransition e in ReviewWorkflow._reviewWorkflow)
      {
        // The first entry of the requested type decides the result. A non-forced entry is refused
        // when the reviewer already has its target status; for example, a Reviewer already Pending
        // cannot use ReopenForMe. A null reviewerStatusesFrom, or an entry with no
        // ReviewerStatusesFrom, skips the starting reviewer status check.
        if (e.TransitionType == transitionType && ReviewWorkflow.IsIntersection(reviewRoles, e.Roles) && (e.StatusesFrom == null || Array.IndexOf<ReviewStatus>(e.StatusesFrom, reviewStatus) >= 0) && (e.ForcedTransition || !(e.ReviewerStatusTo == reviewerStatus)))
          return !reviewerStatusesFrom.HasValue || e.ReviewerStatusesFrom == null || Array.IndexOf<ReviewerStatus>(e.ReviewerStatusesFrom, reviewerStatusesFrom.Value) >= 0;
      }
      return false;
    }

    public static bool CanModifyUserRoles(IEnumerable<ReviewRole> reviewRoles)
    {
      return ReviewWorkflow.IsIntersection(reviewRoles, new ReviewRole[2]{ ReviewRole.Moderator, ReviewRole.Owner });
    }

    public static bool CanRemoveReview(IEnumerable<ReviewRole> reviewRoles)
    {
      return ReviewWorkflow.IsIntersection(reviewRoles, new ReviewRole[3]
      {
        ReviewRole.Moderator, 
        ReviewRole.Owner, 
        ReviewRole.Creator
      });
    }

    public static bool CanModifyTitle(IEnumerable<ReviewRole> reviewRoles)
    {
      return ReviewWorkflow.IsIntersection(reviewRoles, new ReviewRole[3]
      {
        ReviewRole.Moderator, 
        ReviewRole.Assignee, 
        ReviewRole.Owner
      });
    }

    public static bool CanModifyFileItems(IEnumerable<ReviewRole> reviewRoles)
    {
      return ReviewWorkflow.IsIntersection(reviewRoles, new ReviewRole[3]
      {
        ReviewRole.Moderator,
        ReviewRole.Assignee,
        ReviewRole.Owner
      });
    }

    public static bool CanAddComment(IEnumerable<ReviewRole> reviewRoles, ReviewStatus reviewStatus)
    {
      // Needs one of the three roles and a review status that is still open, so Accepted and
      // Closed reviews reject comments.
      return ReviewWorkflow.IsIntersection(reviewRoles, new ReviewRole[3]
      {
        ReviewRole.Reviewer,
        ReviewRole.Moderator,
        ReviewRole.Assignee
      }) && new List<ReviewStatus>()
      {
        ReviewStatus.ReworkNeeded,
        ReviewStatus.Pending,
        ReviewStatus.ResponseRequired
      }.Contains(reviewStatus);
    }

    /// <summary>
    /// Role-only variant with the same three roles that ignores the review status.
    /// </summary>
    public static bool CanAddComment(IEnumerable<ReviewRole> reviewRoles)
    {
      return ReviewWorkflow.IsIntersection(reviewRoles, new ReviewRole[3]
      {
        ReviewRole.Moderator,
        ReviewRole.Reviewer,
        ReviewRole.Assignee
      });
    }

    /// <summary>
    /// Returns true as soon as any element of the first sequence is in the array. An empty role set
    /// gives false, so a caller with no roles is denied everything.
    /// </summary>
    private static bool IsIntersection(IEnumerable<ReviewRole> enumerable1, ReviewRole[] enumerable2)
    {
      foreach (ReviewRole e1 in enumerable1)
      {
        if (Array.IndexOf<ReviewRole>(enumerable2, e1) >= 0)
          return true;
      }
      return false;
    }
  }
}
