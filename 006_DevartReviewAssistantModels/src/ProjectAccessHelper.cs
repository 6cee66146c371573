/*
 * Turns a ProjectRole into yes/no permission checks for the project and its reviews, comments and
 * replies. Each static method passes the role and the roles it allows to In. Owner alone may
 * modify the project or remove, or modify, any review, comment or reply. Owner and Member may
 * modify reviews, comments and replies and remove their own replies.
 */
using System;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  public struct ProjectAccessHelper
  {
    public static bool CanModifyProject(ProjectRole role)
    {
      return In(role, ProjectRole.Owner);
    }

    public static bool CanModifyReviews(ProjectRole role)
    {
      return In(role, ProjectRole.Owner, ProjectRole.Member);
    }

    public static bool CanRemoveAnyReview(ProjectRole role)
    {
      return In(role, ProjectRole.Owner);
    }

    public static bool CanModifyComments(ProjectRole role)
    {
      return In(role, ProjectRole.Owner, ProjectRole.Member);
    }

    public static bool CanRemoveAnyComment(ProjectRole role)
    {
      return In(role, ProjectRole.Owner);
    }

    public static bool CanModifyReplies(ProjectRole role)
    {
      return In(role, ProjectRole.Owner, ProjectRole.Member);
    }

    public static bool CanRemoveOwnReplies(ProjectRole role)
    {
      return In(role, ProjectRole.Owner, ProjectRole.Member);
    }

    public static bool CanModifyAnyReply(ProjectRole role)
    {
      return In(role, ProjectRole.Owner);
    }

    public static bool CanRemoveAnyReply(ProjectRole role)
    {
      return In(role, ProjectRole.Owner);
    }

    private static bool In(ProjectRole role, params ProjectRole[] roles)
    {
      // Array.IndexOf returns -1 when the role is not in the list, so any role not listed gives
      // false.
      return Array.IndexOf(roles, role) >= 0;
    }
  }
}
