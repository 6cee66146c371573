/*
 * Builds a review status report: one row per review, with its task, responsible, observer and
 * tester names, status and last update time. GetReportData first loads each selected project
 * through GetProject to decide on two optional columns, a Project column when more than one
 * project is selected and a Final Decision column when any found project does not use the simple
 * workflow. Review data comes from FillReview2Info and is sorted by project name, then by last
 * update time. Every row builds its values in the same order and at the same insert positions as
 * the columns, so cells stay aligned with headers.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  internal sealed partial class ReviewStatusReporter : Reporter
  {
    #region Fields

    /// <summary>
    /// Per-instance caches keyed by id; a miss is stored as null too, so each user or project id is
    /// queried from Context at most once for this reporter.
    /// </summary>
    private Dictionary<Guid, string> _userCache = new Dictionary<Guid, string>();
    private Dictionary<Guid, ProjectInfo> _projectCache = new Dictionary<Guid, ProjectInfo>();

    #endregion

    #region Helper Types

    private class LastUpdateInfo
    {
      #region Properties

      public Guid ReviewId { get; set; }
      public DateTime LastUpdateTime { get; set; }

      #endregion
    }

    /// <summary>
    /// One report row. Task, project and assigned user are fixed at construction, and the id
    /// collections start empty so callers can add to them without null checks.
    /// </summary>
    private sealed class ReviewInfo
    {
      #region Fields

      private int _taskId;
      private string _taskTitle;
      private Guid _projectId;
      private Guid? _taskAssignedUserId;
      private List<Guid> _reviewerIds;
      private List<Guid> _observerIds;
      /// <summary>
      /// A HashSet, so a tester added twice is listed once, while the reviewer and observer lists
      /// keep any duplicates.
      /// </summary>
      private HashSet<Guid> _testerIds;

      #endregion

      #region Constructors

      public ReviewInfo(int taskId, string taskTitle, Guid projectId, Guid? assignedUserId, ReviewStatus status)
      {
        TaskId = taskId;
        TaskTitle = taskTitle;
        ProjectId = projectId;
        TaskAssignedUserId = assignedUserId;
        ReviewerIds = new List<Guid>();
        ObserverIds = new List<Guid>();
        TesterIds = new HashSet<Guid>();
        Status = status;
      }

      #endregion

      #region Properties

      public int TaskId
      {
        get { return _taskId; }
        private set { _taskId = value; }
      }

      public string TaskTitle
      {
        get { return _taskTitle; }
        private set { _taskTitle = value; }
      }

      public Guid ProjectId
      {
        get { return _projectId; }
        private set { _projectId = value; }
      }

      public Guid? TaskAssignedUserId
      {
        get { return _taskAssignedUserId; }
        private set { _taskAssignedUserId = value; }
      }

      public List<Guid> ReviewerIds
      {
        get { return _reviewerIds; }
        private set { _reviewerIds = value; }
      }

      public List<Guid> ObserverIds
      {
        get { return _observerIds; }
        private set { _observerIds = value; }
      }

      public HashSet<Guid> TesterIds
      {
        get { return _testerIds; }
        private set { _testerIds = value; }
      }

      /// <summary>
      /// Set only when the report spans several projects; otherwise it stays null and the sort
      /// treats it as an empty string.
      /// </summary>
      public string ProjectName { get; set; }
      public DateTime LastUpdateTime { get; set; }
      public ReviewStatus Status { get; set; }

      #endregion
    }

    private class ProjectInfo
    {
      #region Properties

      public string ProjectName { get; set; }
      public bool SimpleWorkflow { get; set; }

      #endregion
    }

    #endregion

    #region Methods

    protected override ReportData GetReportData()
    {
      bool multiProject = _projectIds.Count > 1;
      bool allProjectsSimpleWorkflow = true;

      foreach (var projectId in _projectIds)
      {
        var project = GetProject(projectId);
        // Ids with no matching project are skipped, so if none is found the flag stays true and
        // the Final Decision column is left out.
        if (project != null && !project.SimpleWorkflow)
          allProjectsSimpleWorkflow = false;
      }

      #region Create Columns

      var columns = new List<ReportColumn>
      {
        new ReportColumn(Resources.Task, ReportColumnType.Review),
        new ReportColumn(Resources.ReportResponsible, ReportColumnType.String),
        new ReportColumn(Resources.Observer, ReportColumnType.String),
        new ReportColumn(Resources.Tester, ReportColumnType.String),
        new ReportColumn(Resources.ReportStatus, ReportColumnType.String),
        new ReportColumn(Resources.ReportLastUpdate, ReportColumnType.DateTime, ReportColumnOptions.ShowTime)
      };
      if (multiProject)
        columns.Insert(0, new ReportColumn(Resources.Project, ReportColumnType.String));
      // Index 3 (or 4 after the Project column) places Final Decision right after Observer: Task,
      // Responsible, Observer, Final Decision, Tester, and so on.
      if (!allProjectsSimpleWorkflow)
        columns.Insert(multiProject ? 4 : 3, new ReportColumn(Resources.FinalDecision, ReportColumnType.String));

      #endregion

      var review2Info = FillReview2Info();

      if (multiProject)
      {
        foreach (var reviewInfo in review2Info.Values)
        {
          reviewInfo.ProjectName = GetProject(reviewInfo.ProjectId).ProjectName;
        }
      }

      var reviewsInfo = new List<ReviewInfo>(review2Info.Values);
      // Orders by project name, then oldest update first; in a single-project report every name is
      // null, so the order is by LastUpdateTime alone.
      reviewsInfo.Sort((x, y) =>
      {
        int result = (x.ProjectName ?? string.Empty).CompareTo(y.ProjectName ?? string.Empty);
        if (result == 0)
        {
          result = x.LastUpdateTime.CompareTo(y.LastUpdateTime);
        }
        return result;
      });

      #region Create Rows

      var rows = new List<ReportRow>();
      foreach (var reviewInfo in reviewsInfo)
      {
        // The title is reduced to plain text before display.
        var details = new ReviewDetails(TextHelper.GetPlainText(reviewInfo.TaskTitle, true),
          reviewInfo.TaskId, reviewInfo.ProjectId);

        var items = new List<ReportValue>
        {
          new ReportReviewValue(new List<ReviewDetails> { details }),
          new ReportStringValue(GetUserName(reviewInfo.ReviewerIds)),
          new ReportStringValue(GetUserName(reviewInfo.ObserverIds)),
          new ReportStringValue(GetUserName(reviewInfo.TesterIds)),
          new ReportStringValue(EnumHelper.GetEnumDescription(reviewInfo.Status)),
          new ReportDateTimeValue(reviewInfo.LastUpdateTime)
        };
        if (multiProject)
          items.Insert(0, new ReportProjectValue(reviewInfo.ProjectId, GetProject(reviewInfo.ProjectId).ProjectName));
        // The assigned user fills the Final Decision cell; with none assigned the cell is an empty
        // string.
        if (!allProjectsSimpleWorkflow)
        {
          string approvedByName = string.Empty;
          if (reviewInfo.TaskAssignedUserId != null)
            approvedByName = GetUserName(reviewInfo.TaskAssignedUserId.Value);

          // Must use the same index as the column insert above, or the values shift under the
          // wrong headers.
          items.Insert(multiProject ? 4 : 3, new ReportStringValue(approvedByName));
        }

        var row = new ReportRow { Values = items.ToArray() };
        rows.Add(row);
      }

      #endregion

      return new ReportData(columns.ToArray(), rows.ToArray());
    }

    /// <summary>
    /// Sorts the names and joins them with NamesSeparator plus a line break, so each name sits on
    /// its own line; a null or empty input gives an empty string.
    /// </summary>
    private string GetUserName(IEnumerable<Guid> userIds)
    {
      var names = new List<string>();
      if (userIds != null)
      {
        foreach (var userId in userIds)
        {
          names.Add(GetUserName(userId));
        }
        names.Sort();
      }
      return string.Join(NamesSeparator + Environment.NewLine, names);
    }

    private string GetUserName(Guid userId)
    {
      string result;
      if (!_userCache.TryGetValue(userId, out result))
      {
        var users = Context.Users.Where(x => x.Id == userId);
        var names = users.Select(x => x.FullName);
        // The query is run twice, once for Count and once for First; a missing user yields null,
        // and that null is cached.
        result = names.Count() > 0 ? names.First() : null;

        _userCache[userId] = result;
      }
      return result;
    }

    private ProjectInfo GetProject(Guid projectId)
    {
      ProjectInfo result;
      if (!_projectCache.TryGetValue(projectId, out result))
      {
        var projects = Context.Projects.Where(x => x.Id == projectId);
        // Only the name and the workflow flag are projected, so the cache holds these two values
        // and not the project entity.
        var projectInfos = projects.Select(x => new ProjectInfo { ProjectName = x.Name, SimpleWorkflow = x.SimpleWorkflow });
        result = projectInfos.Count() > 0 ? projectInfos.First() : null;

        _projectCache[projectId] = result;
      }
      return result;
    }

    #endregion
  }
}
