/*
 * Builds a report for a logged-in user. MakeReport checks its arguments and picks a concrete
 * Reporter subclass from the report type. It fills that reporter's fields and opens a data context
 * for the length of the call. It then checks login access and project refusal, and only after both
 * pass asks the subclass for its data. AllItems works out, once per reporter, which project ids
 * the report may cover, using the sender's roles and the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using Assistant = Devart.ReviewAssistant.Contracts;
using Data = Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Common;
using System.Linq.Expressions;
using System.Data.SqlTypes;
using User = Devart.ReviewAssistant.Server.UserLogin;

namespace Devart.ReviewAssistant.Server
{
  internal abstract partial class Reporter
  {
    private ReviewAssistantService _service;
    private Assistant.LoginInfo _loginInfo;
    private Assistant.ReportParameters _params;
    private User _senderInfo;
    /// <summary>
    /// Cache for AllItems; null until the first read, then it holds the same list for the rest of
    /// the reporter's life.
    /// </summary>
    private IList<Guid> _allItems;
    /// <summary>
    /// Set only while MakeReport runs; it is null before the call and again after the finally
    /// block.
    /// </summary>
    private Data.ReviewAssistantContext _context;

    public IList<Guid> ItemsId
    {
      get { return AllItems; }
    }
    public DateTime StartDate
    {
      get { return _params.StartDate; }
    }
    public DateTime EndDate
    {
      get { return _params.EndDate; }
    }

    protected Data.ReviewAssistantContext Context
    {
      get { return _context; }
    }
    private void SetContext(Data.ReviewAssistantContext value)
    {
      _context = value;
    }

    protected Assistant.ReportParameters Parameters
    {
      get { return _params; }
    }

    protected sealed class DataReport
    {
      public Guid ProjectId { get; private set; }
      public bool InGroup { get; private set; }
      public Guid? GroupId { get; private set; }
      public DataReport(Guid id, bool inGroup, Guid? groupId)
      {
        ProjectId = id;
        InGroup = inGroup;
        GroupId = groupId;
      }
    }

    /// <summary>
    /// When true, AllItems keeps only projects where the sender's role is Owner; when false, it
    /// keeps projects where the sender has a project manager role.
    /// </summary>
    protected virtual bool ReportForProjects
    {
      get { return true; }
    }

    public static Assistant.OperationResult MakeReport(
      ReviewAssistantService service, Assistant.LoginInfo loginInfo, Assistant.ReportParameters reportParams, out Assistant.ReportData reportData)
    {
      if (service == null)
        throw new ArgumentNullException("service");
      if (loginInfo == null)
        throw new ArgumentNullException("loginInfo");
      if (reportParams == null)
        throw new ArgumentNullException("reportParams");

      reportData = null;
      // CreateFor returns null for any report type not listed in its switch, which turns into a
      // ServerError result here.
      Reporter reporter = Reporter.CreateFor(reportParams.ReportType);
      if (reporter == null)
        return new Assistant.OperationResult(Assistant.OperationResultStatus.ServerError, "Can't create reporter object.", DateTimeHelper.Now);

      // An unset end date becomes an open upper bound; this changes the caller's parameters object
      // as well.
      if (reportParams.EndDate == DateTime.MinValue)
        reportParams.EndDate = DateTime.MaxValue;

      // helper to work
      reporter._service = service;
      reporter._loginInfo = loginInfo;
      reporter._params = reportParams;
      
      // operation now
      DateTime now = DateTimeHelper.Now;
      
      Data.ReviewAssistantContext context = Data.ReviewAssistantContext.Create();
      reporter.SetContext(context);
      
      Assistant.OperationResult result;
      try
      {
        User senderInfo;
        Assistant.OperationResult securityCheckResult = service.CheckLoginAccess(context, loginInfo, now, out senderInfo);
        if (securityCheckResult.IsError)
        {
          result = securityCheckResult;
        }
        else
        {
          reporter._senderInfo = senderInfo;
          // This early return still runs the finally block, so the context is disposed and
          // reportData stays null.
          if (reporter.IsProjectRefused())
            return new Assistant.OperationResult(Assistant.OperationResultStatus.AccessDenied, Resources.InsufficientRights, now);
          // GetReportData runs while the context is open, and AllItems may query it through
          // IsDeletedProject.
          reportData = reporter.GetReportData();

          result = new Assistant.OperationResult(Assistant.OperationResultStatus.Ok, now);
        }
      }
      catch (Exception e)
      {
        // Any exception becomes an error result instead of propagating; if GetReportData threw,
        // reportData is still null.
        result = ServiceUtils.HandleError(context, "Service unhandled error.", e, now);
      }
      finally
      {
        context.Dispose();
        reporter.SetContext(null);
      }
      return result;
    }
    private static Reporter CreateFor(Assistant.ReportType reportType)
    {
      switch (reportType)
      {
        case Assistant.ReportType.ReviewersStatistics: return new ReviewersReporter();
        case Assistant.ReportType.AuthorsStatistics: return new AuthorsReporter();
        case Assistant.ReportType.UserStatus: return new ReviewReportBuilder();
        case Assistant.ReportType.ReviewStatus: return new ReportBuilder();
        case Assistant.ReportType.CodeCoverage: return new CodeCoverageReporter();
        case Assistant.ReportType.CodeReviewDetails: return new CodeReviewDetailsReporter();
      }
      return null;
    }
    protected abstract Assistant.ReportData GetReportData();

    private IList<Guid> AllItems
    {
      get
      {
        // The list is built from _senderInfo, so it must not be read before the login check has
        // set it.
        if (_allItems == null)
        {
          List<Guid> projectIds = new List<Guid>();
          // With ProjectId set, the list starts with that one id. For example, if the sender is
          // not its Owner, the list ends up empty.
          if (_params.ProjectId.HasValue)
          {
            projectIds.Add(_params.ProjectId.Value);
          }
          else
          {
            projectIds.AddRange(_senderInfo.ProjectIds);
          }
          // remove projects for which user has not the right to see the report
          if (ReportForProjects)
          {
            projectIds.RemoveAll(IsNotProjectManager);
          }
          else
          {
            projectIds.RemoveAll(HasNoProjectManagerRole);
          }

          // Deleted projects are dropped only from the sender's own project list; an explicitly
          // requested project skips this check.
          if (!_params.ProjectId.HasValue)
          {
            // remove deleted projects
            projectIds.RemoveAll(IsDeletedProject);
          }

          _allItems = projectIds;
        }
        return _allItems;
      }
    }

    private bool IsNotProjectManager(Guid projectId)
    {
      return _senderInfo.GetProjectRoleFor(projectId) != ProjectRole.Owner;
    }
    private bool HasNoProjectManagerRole(Guid projectId)
    {
      return !_senderInfo.HasProjectManagerRoleFor(projectId);
    }
    private bool IsDeletedProject(Guid projectId)
    {
      DbSet<Data.Project> setProjects = this.Context.Projects;

      IQueryable<bool> project = setProjects.Where(it => it.Id == projectId).Select(it => it.IsDeleted);
      // A project that is not found counts as not deleted, so it stays in the list; when it is
      // found, its IsDeleted flag decides.
      return (project.Count() > 0) && project.First();
    }
  }
}
