/*
 * The ReviewReportBuilder (Users Status report) members its body calls that the repository does not hold,
 * written from its caller: the authors of the open reviews and the users' update times. No log table remains in
 * the schema, so a user's last activity is the latest of his User.LastActivity (set by the service when he
 * sends a review or comments) and of the modifications of the reviews, comments and replies he wrote in the
 * report's projects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;

internal sealed partial class ReviewReportBuilder
{
  /// <summary>
  /// The author of each open (not closed, not deleted) review of the report's projects, once for each review.
  /// </summary>
  private IEnumerable<Guid> GetAuthorIds()
  {
    IList<Guid> projectIds = ProjectIds;
    return GetContext().Reviews
      .Where(r => projectIds.Contains(r.ProjectId) && !r.IsDeleted && r.Status != ReviewStatus.Closed)
      .Select(r => r.AuthorId).ToList();
  }

  /// <summary>
  /// Update times of the users of the report's projects; the body keeps the latest for each user.
  /// </summary>
  private IEnumerable<LastUpdateInfo> GetLastUpdateInfo()
  {
    IList<Guid> projectIds = ProjectIds;
    ReviewAssistantContext context = GetContext();
    var result = new List<LastUpdateInfo>();
    result.AddRange(context.ProjectUsers.Where(pu => projectIds.Contains(pu.ProjectId) && !pu.IsDeleted && pu.User.LastActivity != null)
      .Select(pu => new { pu.UserId, pu.User.LastActivity }).ToList()
      .Select(u => new LastUpdateInfo { UserId = u.UserId, LastUpdateTime = u.LastActivity.Value }));
    result.AddRange(context.Reviews.Where(r => projectIds.Contains(r.ProjectId) && !r.IsDeleted)
      .GroupBy(r => r.AuthorId).Select(g => new { UserId = g.Key, Modified = g.Max(r => r.RowInfo.Modified) }).ToList()
      .Select(g => new LastUpdateInfo { UserId = g.UserId, LastUpdateTime = g.Modified }));
    result.AddRange(context.Comments.Where(c => projectIds.Contains(c.ProjectId) && !c.IsDeleted)
      .GroupBy(c => c.AuthorId).Select(g => new { UserId = g.Key, Modified = g.Max(c => c.RowInfo.Modified) }).ToList()
      .Select(g => new LastUpdateInfo { UserId = g.UserId, LastUpdateTime = g.Modified }));
    result.AddRange(context.Replies.Where(r => projectIds.Contains(r.Comment.ProjectId) && !r.IsDeleted)
      .GroupBy(r => r.AuthorId).Select(g => new { UserId = g.Key, Modified = g.Max(r => r.RowInfo.Modified) }).ToList()
      .Select(g => new LastUpdateInfo { UserId = g.UserId, LastUpdateTime = g.Modified }));
    return result;
  }
}
