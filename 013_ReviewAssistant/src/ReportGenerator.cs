/*
 * Base class for reports: RunReport picks a generator subclass by report type, fills in the
 * caller's parameters, opens a database context, validates the login and then calls the subclass's
 * BuildReportData. The context, parameters and session are only valid during that call, and the
 * context is disposed and cleared afterwards. ProjectIds gives subclasses the projects the user
 * may report on, computed once per generator and cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;

using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;

abstract class ReportGenerator
{
  #region Private and protected members

  ReviewAssistantService m_clientKey;
  LoginInfo m_loginInfo;

  ReportParameters m_parameters;
  UserSession m_securityInfo;

  /// <summary>
  /// Cache for GetFreeProjects; null until the first read.
  /// </summary>
  IList<Guid> m_freeProjects;

  ReviewAssistantContext m_m_rdbContext;

  protected ReviewAssistantContext GetContext()
  {
    return m_m_rdbContext;
  }

  private void SetContext(ReviewAssistantContext value)
  {
    m_m_rdbContext = value;
  }

  protected ReportParameters GetParameters()
  {
    return m_parameters;
  }

  #endregion

  #region Abstract members

  protected abstract ReportData BuildReportData();

  #endregion

  protected ReportGenerator()
  {
  }

  #region Virtual members

  /// <summary>
  /// True keeps only projects where the user is Author; an override returning false keeps every
  /// project the user is assigned to.
  /// </summary>
  protected virtual bool UseRoleFilter()
  {
    return true;
  }

  #endregion

  #region Public member

  public IList<Guid> ProjectIds
  {
    get { return GetFreeProjects(); }
  }

  public DateTime StartDate
  {
    get
    { return m_parameters.StartDate; }
  }
  
  public DateTime EndDate
  {
    get
    { return m_parameters.EndDate; }
  }

  public static OperationResult RunReport(ReviewAssistantService owner, LoginInfo loginInfo, ReportParameters parameters, out ReportData value)
  {
    if (owner == null)
      throw new ArgumentNullException("owner");

    if (loginInfo == null)
      throw new ArgumentNullException("session");

    if (parameters == null)
      throw new ArgumentNullException("parameters");

    value = null;

    ReportGenerator obj = FromReportType(parameters.ReportType);
    // An unknown report type returns an error before any context is opened.
    if (obj == null)
      return new OperationResult(OperationResultStatus.Error, RAStrings.ErrorUnknownReportType, DateTimeHelper.Now);

    // An unset end date means no upper limit, so MinValue becomes MaxValue.
    if (parameters.EndDate == DateTime.MinValue)
      parameters.EndDate = DateTime.MaxValue;

    obj.m_clientKey = owner;
    obj.m_loginInfo = loginInfo;
    obj.m_parameters = parameters;

    ReviewAssistantContext context;
    DateTime operationTime = DateTimeHelper.Now;

    context = ReviewAssistantContext.Create();
    obj.SetContext(context);

    try
    {
      UserSession securityInfo;
      OperationResult operationResult = owner.ValidateLoginContext(context, loginInfo, operationTime, out securityInfo);

      if (operationResult.IsError)
        return operationResult;

      // This must be set before BuildReportData runs, since ProjectIds reads the session.
      obj.m_securityInfo = securityInfo;

      value = obj.BuildReportData();

      return new OperationResult(OperationResultStatus.Success, operationTime);
    }
    catch (Exception ex)
    {
      // Passing the context lets database failures carry its SQL log.
      return ReviewHelpers.CreateErrorResult(context, RAStrings.ErrorGeneratingReport, ex, operationTime);
    }
    finally
    {
      context.Dispose();
      // Clearing the context keeps the generator from reaching the disposed context later.
      obj.SetContext(null); 
    }
  }

  private static ReportGenerator FromReportType(ReportType value)
  {
    switch (value)
    {
      case ReportType.ReviewAnalysis:
        return new ReviewReportBuilder2();

      case ReportType.CommonReviews:
        return new ReviewReportGenerator();

      case ReportType.ProjectStructure:
        return new ReviewReportBuilder();

      case ReportType.UserActivity:
        return new ReportBuilder();

      case ReportType.ProgrammerActivity:
        return new ReviewReportProvider();

      case ReportType.ClosedReviews:
        return new ReviewReportFormatter();

      default:
        return null;
    }
  }

  private IList<Guid> GetFreeProjects()
  {
    if (m_freeProjects == null)
    {
      List<Guid> projectIds = new List<Guid>();

      // An explicit project limits the list to that one; otherwise every project in the session is
      // a candidate, and role filtering applies either way.
      if (m_parameters.ProjectId != null)
        projectIds.Add(m_parameters.ProjectId.Value);
      else
      {
        projectIds.AddRange(m_securityInfo.AllProjectsIds);
      }

      if (UseRoleFilter())
      {
        projectIds.RemoveAll(item => (m_securityInfo.GetProjectRole(item) != ProjectRole.Owner));
      }
      else
      {
        projectIds.RemoveAll(item => !m_securityInfo.IsAssignedToProject(item));
      }

      // Deleted projects are dropped only when no project was named; a project absent from the
      // table is kept, because removal needs a row marked deleted.
      if (m_parameters.ProjectId == null)
      {
        projectIds.RemoveAll(item =>
        {
          var result = (from project in GetContext().Projects
                        where (project.Id == item)
                        select project.IsDeleted);

          return (result.Count() > 0) && result.First();
        });
      }

      m_freeProjects = projectIds;
    }

    return m_freeProjects;
  }

  #endregion 

  /// <summary>
  /// Holds a project id, an enabled flag and an optional parent id, all set once in the
  /// constructor.
  /// </summary>
  protected sealed class ProjectSelection
  {
    Guid projectId;
    bool isEnabled;
    Guid? parentId;

    public ProjectSelection(Guid projectId, bool isEnabled, Guid? parentId)
    {
      SetProjectId(projectId);
      SetIsEnabled(isEnabled);
      SetParentId(parentId);
    }

    public Guid GetProjectId()
    {
      return projectId;
    }

    private void SetProjectId(Guid value)
    {
      projectId = value;
    }

    public bool GetIsEnabled()
    {
      return isEnabled;
    }

    private void SetIsEnabled(bool value)
    {
      isEnabled = value;
    }

    public Guid? GetParentId()
    {
      return parentId;
    }

    private void SetParentId(Guid? value)
    {
      parentId = value;
    }
  }
}
