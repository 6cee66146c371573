using System;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
  public struct ProjectAccessHelper
  {
    public static bool CanModifyProject(ProjectRole role)
    {
      return In(role, ProjectRole.ProjectManager);
    }

    public static bool CanModifyReviews(ProjectRole role)
    {
      return In(role, ProjectRole.ProjectManager, ProjectRole.Owner);
    }

    public static bool CanRemoveAnyReview(ProjectRole role)
    {
      return In(role, ProjectRole.ProjectManager);
    }

    public static bool CanModifyComments(ProjectRole role)
    {
      return In(role, ProjectRole.ProjectManager, ProjectRole.Owner);
    }

    public static bool CanRemoveAnyComment(ProjectRole role)
    {
      return In(role, ProjectRole.ProjectManager);
    }

    public static bool CanModifyReplies(ProjectRole role)
    {
      return In(role, ProjectRole.ProjectManager, ProjectRole.Owner);
    }

    public static bool CanRemoveOwnReplies(ProjectRole role)
    {
      return In(role, ProjectRole.ProjectManager, ProjectRole.Owner);
    }

    public static bool CanModifyAnyReply(ProjectRole role)
    {
      return In(role, ProjectRole.ProjectManager);
    }

    public static bool CanRemoveAnyReply(ProjectRole role)
    {
      return In(role, ProjectRole.ProjectManager);
    }

    private static bool In(ProjectRole role, params ProjectRole[] roles)
    {
      return Array.IndexOf(roles, role) >= 0;
    }
  }
}
