/*
 * Members the service's code asks of the database entities, which the entities (005) do not declare, written
 * from their callers.
 */
using System;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  internal static class EntityExtensions
  {
    /// <summary>
    /// Whether the member has the role in his project (ReviewSender.SetReviewStatus).
    /// </summary>
    public static bool IsRoleIn(this ProjectUser projectUser, ProjectRole role)
    {
      return projectUser.Role == role;
    }

    /// <summary>
    /// The row version of the user (DemoCreator).
    /// </summary>
    public static int GetVersion(this User user)
    {
      return user.RowInfo.Version;
    }
  }

  /// <summary>
  /// The reviewer test ReviewSender.SetReviewStatus names Reviewer.NotUnknownReviewer.
  /// </summary>
  internal static class ReviewerFilters
  {
    /// <summary>
    /// Whether the reviewer is a known user.
    /// </summary>
    public static bool NotUnknownReviewer(Models.Reviewer reviewer)
    {
      return reviewer.UserId != Guid.Empty;
    }
  }
}
