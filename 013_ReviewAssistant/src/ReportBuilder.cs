/*
 * Builds a report of open, undeleted reviews in the selected projects, one row per review.
 * BuildReportData decides which optional columns appear, GetReviewsInfo loads reviews per project
 * into ReviewRecord objects, and rows are emitted sorted by ReviewInfoComparison. User and project
 * lookups go through per-instance caches, so each id is queried at most once per builder. Values
 * in each row are inserted at the same positions as their columns so the two stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Devart.ReviewAssistant.Data;
using Contracts = Devart.ReviewAssistant.Contracts;
using Common = Devart.ReviewAssistant.Common;
using Resources = Devart.ReviewAssistant.Server.ReportResources;


internal sealed partial class ReportBuilder: Devart.ReviewAssistant.Server.Reporter
{
  /// <summary>
  /// Caches keyed by id; a null entry records that the id was not found, so it is not queried
  /// again.
  /// </summary>
  private Dictionary<Guid, string> cachedUserName = new Dictionary<Guid, string>();
  private Dictionary<Guid, ProjectInfo> projectsInfo = new Dictionary<Guid, ProjectInfo>();

  private class ProjectInfo
  {
    public string ProjectName { get; set; }
    public bool SimpleWorkflow { get; set; }
  }

  private class LastUpdateInfo
  {
    public Guid ReviewId { get; set; }
    public DateTime LastUpdateTime { get; set; }
  }

  /// <summary>
  /// Per-review data gathered for one report row; the id lists are created in the constructor, so
  /// they are never null, and only project name and last update time can be set later.
  /// </summary>
  private sealed class ReviewRecord
  {
    private int numericId;
    private string title;
    private Guid projectId;
    private Guid? moderatorId;
    private List<Guid> reviewerUserIds;
    private List<Guid> assigneeUserIds;
    private HashSet<Guid> activeUserIds;
    private string projectName;
    private DateTime lastUpdateTime;

    public ReviewRecord(int numericId, string title, Guid projectId, Guid? moderatorId)
    {
      SetNumericId(numericId);
      SetTitle(title);
      SetProjectId(projectId);
      SetModeratorId(moderatorId);
      SetReviewerUserIds(new List<Guid>());
      SetAssigneeUserIds(new List<Guid>());
      SetActiveUserIds(new HashSet<Guid>());
    }

    public int GetNumericId()
    {
      return numericId;
    }

    private void SetNumericId(int value)
    {
      numericId = value;
    }

    public string GetTitle()
    {
      return title;
    }

    private void SetTitle(string value)
    {
      title = value;
    }

    public Guid GetProjectId()
    {
      return projectId;
    }

    private void SetProjectId(Guid value)
    {
      projectId = value;
    }

    public Guid? GetModeratorId()
    {
      return moderatorId;
    }

    private void SetModeratorId(Guid? value)
    {
      moderatorId = value;
    }

    public List<Guid> GetReviewerUserIds()
    {
      return reviewerUserIds;
    }

    private void SetReviewerUserIds(List<Guid> value)
    {
      reviewerUserIds = value;
    }

    public List<Guid> GetAssigneeUserIds()
    {
      return assigneeUserIds;
    }

    private void SetAssigneeUserIds(List<Guid> value)
    {
      assigneeUserIds = value;
    }

    public HashSet<Guid> GetActiveUserIds()
    {
      return activeUserIds;
    }

    private void SetActiveUserIds(HashSet<Guid> value)
    {
      activeUserIds = value;
    }

    public string GetProjectName()
    {
      return projectName;
    }

    public void SetProjectName(string value)
    {
      projectName = value;
    }

    public DateTime GetLastUpdateTime()
    {
      return lastUpdateTime;
    }

    public void SetLastUpdateTime(DateTime value)
    {
      lastUpdateTime = value;
    }
  }

  protected override Contracts.ReportData GetReportData()
  {
    // A Project column is added only when more than one project is selected.
    bool additionalColumn = ProjectIds.Count > 1;
    // Stays true only if every project whose info was found uses the simple workflow; unknown
    // projects are ignored.
    bool additionalColumn2 = true;
    foreach (Guid projectId in ProjectIds)
    {
      ProjectInfo projectInfo = GetProjectInfo(projectId);
      if (projectInfo != null && !projectInfo.SimpleWorkflow)
      {
        additionalColumn2 = false;
        break;
      }
    }

    List<Contracts.ReportColumn> columns = new List<Contracts.ReportColumn>();
    {
      columns.Add(new Contracts.ReportColumn(Resources.Strings.ReviewColumnTitle, Contracts.ReportColumnType.ReviewLink));
      columns.Add(new Contracts.ReportColumn(Resources.Strings.AssigneesColumnTitle, Contracts.ReportColumnType.String));
      columns.Add(new Contracts.ReportColumn(Resources.Strings.ReviewersColumnTitle, Contracts.ReportColumnType.String));
      columns.Add(new Contracts.ReportColumn(Resources.Strings.WaitingForColumnTitle, Contracts.ReportColumnType.String));
      columns.Add(new Contracts.ReportColumn(Resources.Strings.LastUpdateColumnTitle, Contracts.ReportColumnType.DateTime, Contracts.ReportColumnOptions.ShowRelativeTime));
      if (additionalColumn)
      {
        columns.Insert(0, new Contracts.ReportColumn(Resources.Strings.ProjectColumnTitle, Contracts.ReportColumnType.String));
      }
      if (!additionalColumn2)
      {
        // With both extras the columns are Project, Review, Assignees, Reviewers, Role, Waiting
        // for, Last update; the Role index 4 or 3 places it after Reviewers.
        columns.Insert(additionalColumn ? 4 : 3, new Contracts.ReportColumn(Resources.Strings.RoleColumnTitle, Contracts.ReportColumnType.String));
      }
    }

    Dictionary<Guid, ReviewRecord> reviews = GetReviewsInfo();
    // Project names are filled only for multi-project reports, so with one project all names are
    // null and sorting falls back to last update time.
    if (additionalColumn)
    {
      foreach (ReviewRecord reviewInfo in reviews.Values)
      {
        reviewInfo.SetProjectName(GetProjectInfo(reviewInfo.GetProjectId()).ProjectName);
      }
    }
    List<ReviewRecord> reviewRows = new List<ReviewRecord>(reviews.Values);
    reviewRows.Sort(ReviewInfoComparison);

    List<Contracts.ReportRow> rows = new List<Contracts.ReportRow>();
    foreach (ReviewRecord reviewInfo in reviewRows)
    {
      Contracts.ReviewDetails reviewDetails = new Contracts.ReviewDetails(Common.TextHelper.GetPlainText(reviewInfo.GetTitle(), true),
        reviewInfo.GetNumericId(), reviewInfo.GetProjectId());

      List<Contracts.ReportValue> values = new List<Contracts.ReportValue>();
      {
        values.Add(new Contracts.ReportReviewValue(new List<Contracts.ReviewDetails> { reviewDetails }));
        values.Add(new Contracts.ReportStringValue(ExpandUsers(reviewInfo.GetAssigneeUserIds())));
        values.Add(new Contracts.ReportStringValue(ExpandUsers(reviewInfo.GetReviewerUserIds())));
        values.Add(new Contracts.ReportStringValue(ExpandUsers(reviewInfo.GetActiveUserIds())));
        values.Add(new Contracts.ReportDateTimeValue(reviewInfo.GetLastUpdateTime()));
        if (additionalColumn)
        {
          values.Insert(0, new Contracts.ReportProjectValue(reviewInfo.GetProjectId(), GetProjectInfo(reviewInfo.GetProjectId()).ProjectName));
        }
        if (!additionalColumn2)
        {
          string role = String.Empty;
          if (reviewInfo.GetModeratorId().HasValue)
            role = GetUserName(reviewInfo.GetModeratorId().Value);
          // The Role cell holds the moderator's name, or is empty when the review has no
          // moderator; its index must match the Role column inserted above.
          values.Insert(additionalColumn ? 4 : 3, new Contracts.ReportStringValue(role));
        }
      }

      Contracts.ReportRow row = new Contracts.ReportRow
      {
        Values = values.ToArray()
      };
      rows.Add(row);
    }

    return new Contracts.ReportData(columns.ToArray(), rows.ToArray());
  }

  private Dictionary<Guid, ReviewRecord> GetReviewsInfo()
  {
    Dictionary<Guid, ReviewRecord> reviews = new Dictionary<Guid, ReviewRecord>();

    foreach (Guid projectId in ProjectIds)
    {
      // Reviews are filtered to the current project and to those neither closed nor deleted,
      // with reviewers and assignees loaded in the same query.
      foreach (Review review in
        GetContext().Reviews.Include(r => r.Reviewers).Include(r => r.Assignees).
        Where(r => (int)r.Status != (int)Common.ReviewStatus.Closed && !r.IsDeleted && r.ProjectId == projectId))
      {
        ReviewRecord reviewInfo = new ReviewRecord(review.NumericId, review.Title, review.ProjectId, review.ModeratorId);
        foreach (Reviewer reviewer in review.Reviewers)
        {
          reviewInfo.GetReviewerUserIds().Add(reviewer.UserId);
          // Who must act next: undecided reviewers, every assignee while the review is in Fix
          // status, and the moderator while it is in moderator-opinion discussion; the set drops
          // duplicates.
          if (reviewer.Status == Common.ReviewerStatus.Pending)
          {
            reviewInfo.GetActiveUserIds().Add(reviewer.UserId);
          }
        }
        foreach (ReviewAssignee reviewAssignee in review.Assignees)
        {
          reviewInfo.GetAssigneeUserIds().Add(reviewAssignee.UserId);
          if (review.Status == Common.ReviewStatus.ReworkNeeded)
          {
            reviewInfo.GetActiveUserIds().Add(reviewAssignee.UserId);
          }
        }
        if (review.Status == Common.ReviewStatus.ResponseRequired)
        {
          if (reviewInfo.GetModeratorId() != null)
            reviewInfo.GetActiveUserIds().Add(reviewInfo.GetModeratorId().Value);
        }
        // Keyed by the review's Id rather than NumericId, so the last-update entries below can be
        // matched.
        reviews[review.Id] = reviewInfo;
      }

      // Keeps the latest time among the entries for each review; entries for reviews not loaded
      // are skipped, and a review with no entry keeps DateTime's default value.
      foreach (LastUpdateInfo lastUpdateInfo in GetReviewsLastUpdateTime(projectId))
      {
        ReviewRecord ri;
        if (reviews.TryGetValue(lastUpdateInfo.ReviewId, out ri))
        {
          if (lastUpdateInfo.LastUpdateTime > ri.GetLastUpdateTime())
          {
            ri.SetLastUpdateTime(lastUpdateInfo.LastUpdateTime);
          }
        }
      }
    }

    return reviews;
  }

  /// <summary>
  /// Sorted names are joined by a comma and a line break, so ids A and B give "A,\r\nB" on Windows;
  /// null or empty input gives an empty string.
  /// </summary>
  private string ExpandUsers(IEnumerable<Guid> ids)
  {
    List<string> users = new List<string>();
    if (ids != null)
    {
      foreach (Guid id in ids)
      {
        users.Add(GetUserName(id));
      }
      users.Sort();
    }
    return String.Join("," + Environment.NewLine, users);
  }

  private string GetUserName(Guid id)
  {
    string userName;
    if (!cachedUserName.TryGetValue(id, out userName))
    {
      // Count and First each run a query, so a found user costs two database round trips before
      // caching.
      var u1 = GetContext().Users.Where(u => u.Id == id).Select(u => u.FullName);
      if (u1.Count() > 0)
      {
        userName = u1.First();
      }
      else userName = null;
      cachedUserName[id] = userName;
    }
    return userName;
  }

  private ProjectInfo GetProjectInfo(Guid id)
  {
    ProjectInfo projectInfo;
    if (!projectsInfo.TryGetValue(id, out projectInfo))
    {
      var p1 = GetContext().Projects.Where(x => x.Id == id).Select(p => new ProjectInfo { ProjectName = p.Name, SimpleWorkflow = p.SimpleWorkflow });
      if (p1.Count() > 0)
      {
        projectInfo = p1.First();
      }
      else projectInfo = null;
      projectsInfo[id] = projectInfo;
    }
    return projectInfo;
  }

  /// <summary>
  /// Orders by project name, with null treated as empty, then by last update time ascending.
  /// </summary>
  private static int ReviewInfoComparison(ReviewRecord x, ReviewRecord y)
  {
    int i = (x.GetProjectName() ?? String.Empty).CompareTo(y.GetProjectName() ?? String.Empty);
    if (i == 0)
    {
      i = x.GetLastUpdateTime().CompareTo(y.GetLastUpdateTime());
    }
    return i;
  }
}
