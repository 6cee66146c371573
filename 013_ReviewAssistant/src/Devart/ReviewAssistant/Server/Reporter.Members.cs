/*
 * The Reporter members its subclasses and the service call, written from those callers: the accessors under the
 * names the subclasses use (the global-namespace report classes built on it use ReportGenerator's names), the
 * refusal of a named project the caller may not report on, the per-user dictionary, and the helpers the reports
 * call that the repository does not hold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  internal abstract partial class Reporter
  {
    protected IList<Guid> ProjectIds
    {
      get { return ItemsId; }
    }

    protected ReviewAssistantContext GetContext()
    {
      return Context;
    }

    protected ReviewAssistantContext GetDataContext()
    {
      return Context;
    }

    protected ReportParameters GetParameters()
    {
      return Parameters;
    }

    /// <summary>
    /// Whether a report's data may be kept for the next request; no report is kept.
    /// </summary>
    protected virtual bool IsCacheable
    {
      get { return false; }
    }

    /// <summary>
    /// One entry for each member of the report's projects, made by the factory from his id and full name.
    /// </summary>
    protected Dictionary<Guid, T> AddUserInfo<T>(Func<Guid, string, T> factory)
    {
      var result = new Dictionary<Guid, T>();
      IList<Guid> projectIds = ItemsId;
      var users = Context.ProjectUsers.Where(pu => projectIds.Contains(pu.ProjectId) && !pu.IsDeleted && !pu.User.IsDeleted)
        .Select(pu => new { pu.User.Id, pu.User.FullName }).Distinct().ToList();
      foreach (var user in users)
        result[user.Id] = factory(user.Id, user.FullName);
      return result;
    }

    protected Dictionary<Guid, T> GetDictionary<T>(Func<Guid, string, T> factory)
    {
      return AddUserInfo(factory);
    }

    /// <summary>
    /// A project named in the parameters that the caller may not report on (MakeReport answers AccessDenied).
    /// </summary>
    private bool IsProjectRefused()
    {
      return Parameters.ProjectId.HasValue && !ItemsId.Contains(Parameters.ProjectId.Value);
    }
  }

  internal sealed partial class ReviewersReporter
  {
    /// <summary>
    /// Counts, for each reviewer, the reviews of the report's projects created in the report's period that he
    /// reviews, and how many of them he accepted or asked to rework.
    /// </summary>
    private void GenerateReportRows(Dictionary<Guid, UserInfo> userDictionary)
    {
      IList<Guid> projectIds = ItemsId;
      DateTime startDate = StartDate;
      DateTime endDate = EndDate;
      var reviewers = Context.Reviewers
        .Where(r => projectIds.Contains(r.Review.ProjectId) && !r.Review.IsDeleted
          && r.Review.RowInfo.Created >= startDate && r.Review.RowInfo.Created <= endDate)
        .Select(r => new { r.UserId, r.Status }).ToList();
      foreach (var reviewer in reviewers)
      {
        UserInfo userInfo;
        if (!userDictionary.TryGetValue(reviewer.UserId, out userInfo))
          continue;
        userInfo.ReviewCount++;
        if (reviewer.Status == ReviewerStatus.Accepted)
          userInfo.ApprovedCount++;
        else if (reviewer.Status == ReviewerStatus.ReworkNeeded)
          userInfo.RejectedCount++;
      }
    }

    private void CalculateReportRows(Dictionary<Guid, UserInfo> userDictionary)
    {
      foreach (UserInfo userInfo in userDictionary.Values)
      {
        if (userInfo.ReviewCount == 0)
          continue;
        userInfo.ApprovedChance = 100.0 * userInfo.ApprovedCount / userInfo.ReviewCount;
        userInfo.RejectedChance = 100.0 * userInfo.RejectedCount / userInfo.ReviewCount;
      }
    }
  }

  internal sealed partial class CodeCoverageReporter
  {
    /// <summary>
    /// Reads the title, number and project of the reviews the revisions are related to.
    /// </summary>
    private void LoadReviewDetails(IEnumerable<RevisionInfo> revisions)
    {
      List<Guid> reviewIds = revisions.SelectMany(r => r.RelatedReviews).Distinct().Where(id => !reviewDetails.ContainsKey(id)).ToList();
      if (reviewIds.Count == 0)
        return;
      foreach (var review in Context.Reviews.Where(r => reviewIds.Contains(r.Id)).Select(r => new { r.Id, r.Title, r.NumericId, r.ProjectId }).ToList())
        reviewDetails[review.Id] = new ReviewDetails(TextHelper.GetPlainText(review.Title, true), review.NumericId, review.ProjectId);
    }
  }
}
