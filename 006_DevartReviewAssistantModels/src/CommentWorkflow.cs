/*
 * Written from its callers (002 CommentViewModel, 013 ReviewAssistantService and Service.svc): the
 * comment workflow, beside ReviewWorkflow. Each transition names the roles that may make it, the
 * statuses it starts from and the status it leads to. Finish (the assignee's or moderator's
 * "fixed") leads from Open to Fixed; Reopen leads back to Open; a comment that is not a defect may be
 * closed from Open or Fixed (CloseRegular), a defect only once it is fixed (CloseStrict); RevertClose
 * takes a closed comment back to Fixed. The author and the moderator may modify and remove a
 * comment; the assignee may also modify it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  public static class CommentWorkflow
  {
    private static readonly CommentTransition[] _commentWorkflow =
    {
      new CommentTransition(CommentTransitionType.Finish,
        new[] { CommentRole.Assignee, CommentRole.Moderator },
        new[] { CommentStatus.Open }, CommentStatus.Fixed),
      new CommentTransition(CommentTransitionType.Reopen,
        new[] { CommentRole.Creator, CommentRole.Moderator, CommentRole.Reviewer },
        new[] { CommentStatus.Fixed, CommentStatus.Closed }, CommentStatus.Open),
      new CommentTransition(CommentTransitionType.CloseRegular,
        new[] { CommentRole.Creator, CommentRole.Moderator },
        new[] { CommentStatus.Open, CommentStatus.Fixed }, CommentStatus.Closed),
      new CommentTransition(CommentTransitionType.CloseStrict,
        new[] { CommentRole.Creator, CommentRole.Moderator },
        new[] { CommentStatus.Fixed }, CommentStatus.Closed),
      new CommentTransition(CommentTransitionType.RevertClose,
        new[] { CommentRole.Creator, CommentRole.Moderator },
        new[] { CommentStatus.Closed }, CommentStatus.Fixed)
    };

    public static CommentTransition GetTransition(CommentTransitionType transitionType)
    {
      return _commentWorkflow.FirstOrDefault(e => e.TransitionType == transitionType);
    }

    /// <summary>
    /// Whether the roles may make the transition from the comment's status. A defect is closed only
    /// by CloseStrict, any other comment only by CloseRegular.
    /// </summary>
    public static bool CanDoTransition(CommentTransitionType transitionType, IEnumerable<CommentRole> commentRoles, CommentStatus commentStatus, bool hasDefect)
    {
      if (transitionType == CommentTransitionType.CloseRegular && hasDefect)
        return false;
      CommentTransition transition = GetTransition(transitionType);
      return transition != null && IsIntersection(commentRoles, transition.Roles) && Array.IndexOf(transition.StatusesFrom, commentStatus) >= 0;
    }

    /// <summary>
    /// Whether the roles may change the comment's status from statusFrom to statusTo by any
    /// transition.
    /// </summary>
    public static bool CanDoTransition(IEnumerable<CommentRole> commentRoles, CommentStatus statusFrom, CommentStatus statusTo, bool hasDefect)
    {
      foreach (CommentTransition e in _commentWorkflow)
      {
        if (e.StatusTo == statusTo && CanDoTransition(e.TransitionType, commentRoles, statusFrom, hasDefect))
          return true;
      }
      return false;
    }

    public static bool CanModifyComment(IEnumerable<CommentRole> commentRoles)
    {
      return IsIntersection(commentRoles, new[] { CommentRole.Creator, CommentRole.Moderator, CommentRole.Assignee });
    }

    public static bool CanRemoveComment(IEnumerable<CommentRole> commentRoles)
    {
      return IsIntersection(commentRoles, new[] { CommentRole.Creator, CommentRole.Moderator });
    }

    private static bool IsIntersection(IEnumerable<CommentRole> enumerable1, CommentRole[] enumerable2)
    {
      foreach (CommentRole e1 in enumerable1)
      {
        if (Array.IndexOf(enumerable2, e1) >= 0)
          return true;
      }
      return false;
    }
  }
}
