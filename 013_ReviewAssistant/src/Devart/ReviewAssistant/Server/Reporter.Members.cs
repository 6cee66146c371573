/*
 * The Reporter members its subclasses and the service call, written from those callers: the accessors under the
 * names the subclasses use, the login check, and the report bodies the repository does not hold.
 *
 * Only what compiles the service is here (the reports issue checks and completes the reports): three reports
 * have no body in the repository (Authors, UserStatus, CodeReviewDetails) and refuse to run until it writes them;
 * the helpers the other three call are written from their callers.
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

    protected static ReportData NotWritten(ReportType reportType)
    {
      throw new NotSupportedException(string.Format("The report {0} has no body in the repository yet.", reportType));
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

  internal sealed partial class ReviewStatusReporter
  {
    private const string NamesSeparator = ",";

    private IList<Guid> _projectIds
    {
      get { return ItemsId; }
    }

    /// <summary>
    /// The open reviews of the report's projects, by review id.
    /// </summary>
    private Dictionary<Guid, ReviewInfo> FillReview2Info()
    {
      IList<Guid> projectIds = _projectIds;
      var result = new Dictionary<Guid, ReviewInfo>();
      var reviews = Context.Reviews.Where(r => projectIds.Contains(r.ProjectId) && !r.IsDeleted && r.Status != ReviewStatus.Closed)
        .Select(r => new
        {
          r.Id, r.NumericId, r.Title, r.ProjectId, r.ModeratorId, r.Status, r.RowInfo.Modified,
          Reviewers = r.Reviewers.Select(x => x.UserId), Watchers = r.Watchers.Select(x => x.UserId), Assignees = r.Assignees.Select(x => x.UserId)
        }).ToList();
      foreach (var review in reviews)
      {
        var info = new ReviewInfo(review.NumericId, review.Title, review.ProjectId, review.ModeratorId, review.Status);
        info.LastUpdateTime = review.Modified;
        info.ReviewerIds.AddRange(review.Reviewers);
        info.ObserverIds.AddRange(review.Watchers);
        foreach (Guid assigneeId in review.Assignees)
          info.TesterIds.Add(assigneeId);
        result[review.Id] = info;
      }
      return result;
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
        reviewDetails[review.Id] = new ReviewDetails(review.Title, review.NumericId, review.ProjectId);
    }
  }

  internal sealed partial class AuthorsReporter
  {
    protected override ReportData GetReportData()
    {
      return NotWritten(ReportType.AuthorsStatistics);
    }
  }

  internal sealed partial class UserStatusReporter
  {
    protected override ReportData GetReportData()
    {
      return NotWritten(ReportType.UserStatus);
    }
  }

  internal sealed partial class CodeReviewDetailsReporter
  {
    protected override ReportData GetReportData()
    {
      return NotWritten(ReportType.CodeReviewDetails);
    }
  }

  /// <summary>
  /// The typed data set of the Code Review Details report, as far as CodeReviewDetailsReporter uses it (the
  /// reports issue writes the whole set, shared with the client's report view).
  /// </summary>
  internal sealed class CodeReviewDetailsReportDataSet
  {
    public sealed class RepositoriesRow
    {
      public string Revisions { get; set; }
    }
  }
}
