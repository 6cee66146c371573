/*
 * The ReportBuilder (Reviews Status report) member its body calls that the repository does not hold, written
 * from its caller. No log table remains in the schema, so a review's last update is the latest modification of
 * the review itself, of its comments and of their replies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Data;

internal sealed partial class ReportBuilder
{
  /// <summary>
  /// Update times of the project's reviews (not deleted): one entry for each review, one for the latest of its
  /// comments and one for the latest of its comments' replies; the body keeps the latest for each review.
  /// </summary>
  private IEnumerable<LastUpdateInfo> GetReviewsLastUpdateTime(Guid projectId)
  {
    ReviewAssistantContext context = GetContext();
    var result = new List<LastUpdateInfo>();
    result.AddRange(context.Reviews.Where(r => r.ProjectId == projectId && !r.IsDeleted)
      .Select(r => new { r.Id, r.RowInfo.Modified }).ToList()
      .Select(r => new LastUpdateInfo { ReviewId = r.Id, LastUpdateTime = r.Modified }));
    result.AddRange(context.Comments.Where(c => c.ProjectId == projectId && !c.IsDeleted && c.ReviewId != null)
      .GroupBy(c => c.ReviewId.Value).Select(g => new { ReviewId = g.Key, Modified = g.Max(c => c.RowInfo.Modified) }).ToList()
      .Select(g => new LastUpdateInfo { ReviewId = g.ReviewId, LastUpdateTime = g.Modified }));
    result.AddRange(context.Replies.Where(r => r.Comment.ProjectId == projectId && !r.IsDeleted && !r.Comment.IsDeleted && r.Comment.ReviewId != null)
      .GroupBy(r => r.Comment.ReviewId.Value).Select(g => new { ReviewId = g.Key, Modified = g.Max(r => r.RowInfo.Modified) }).ToList()
      .Select(g => new LastUpdateInfo { ReviewId = g.ReviewId, LastUpdateTime = g.Modified }));
    return result;
  }
}
