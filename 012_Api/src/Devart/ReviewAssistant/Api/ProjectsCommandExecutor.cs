/*
 * Writes a report of projects from the service's hierarchy data, optionally limited to ids or
 * names given on the command line, and with repositories and members when verbose mode is on.
 * ExecuteProtected fetches the data once and passes the service's failure result back before
 * writing anything. Otherwise it builds a user lookup by id and calls FillHierarchyDate for each
 * matching project, in name order. GetParameters returns the same parameters instance that both
 * methods read, so the values set on it decide filtering and verbosity.
 */
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Api.Properties;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Api
{
  internal sealed class ProjectsCommandExecutor : CommandExecutorBase
  {
    private readonly ProjectsParameters parameters = new ProjectsParameters();

    public ProjectsCommandExecutor()
    {
    }

    protected override string CommandName
    {
      get { return Resources.ProjectsCommandName; }
    }

    protected override ParametersBase GetParameters()
    {
      return this.parameters;
    }

    protected override OperationResult ExecuteProtected(IReportWriter writer, IReviewAssistantService service, LoginInfo login)
    {
      DataFilter filter = new DataFilter();
      filter.Version = -1;
      filter.ProjectFilter = new ProjectFilter(true);

      HierarchyData hierarchyData;
      // On failure the service result is returned unchanged before BeginDocument, so no partial
      // report is written.
      OperationResult operationResult = service.GetHierarchyData(login, filter, out hierarchyData);
      if (!operationResult.IsOk)
      {
        return operationResult;
      }

      writer.BeginDocument();
      writer.BeginSection(Resources.ProjectsCommandXmlArrayItem);

      // An empty Projects list means no filtering, so every project in the hierarchy data is
      // written.
      var isNeedAllProjects = this.parameters.Projects.Count == 0;
     
      // Filter values are upper-cased once so they compare case-insensitively; for example "alpha"
      // becomes "ALPHA" and matches a project named "Alpha".
      List<string> projectsFilter = new List<string>();
      foreach (var projectName in this.parameters.Projects)
      {
        projectsFilter.Add(projectName.ToUpperInvariant());
      }
     
      // The lookup is built once and shared by every project, because member entries carry only a
      // user id.
      var usersOfProject = GetUsersOfProject(hierarchyData);

      foreach (var projectInfo in hierarchyData.Projects.OrderBy(p => p.Project.Name))
      {
        var idAsText = projectInfo.Project.Id.ToString().ToUpperInvariant();
        var nameAsText = projectInfo.Project.Name.ToUpperInvariant();
        // A filter value must equal the whole id text or the whole name; a fragment of a name does
        // not match.
        if (isNeedAllProjects || projectsFilter.Contains(idAsText) || projectsFilter.Contains(nameAsText))
        {
          this.FillHierarchyDate(writer, usersOfProject, projectInfo);
        }
      }

      writer.EndSection();
      writer.EndDocument();

      return OperationResult.Ok;
    }

    /// <summary>
    /// Maps each hierarchy user's id to the user; Dictionary.Add throws if two users share an id.
    /// </summary>
    private static Dictionary<System.Guid, User> GetUsersOfProject(HierarchyData data)
    {
      Dictionary<System.Guid, User> usersOfProject = new Dictionary<System.Guid, User>();
      foreach (User user in data.Users)
      {
        usersOfProject.Add(user.Id, user);
      }

      return usersOfProject;
    }

    private void FillHierarchyDate(IReportWriter writer, Dictionary<System.Guid, User> usersOfProject, ProjectInfo projectInfo)
    {
      writer.BeginSection(Resources.ProjectsItemName);
      writer.WriteField(Resources.ProjectsIdName, projectInfo.Project.Id.ToString());
      writer.WriteField(Resources.ProjectsProjectName, projectInfo.Project.Name);

      // Without verbose mode a project section holds only its id and name.
      if (this.parameters.IsVerbose)
      {
        writer.BeginSection(Resources.ProjectsRepositiriesArrayName);
        // A null repository list still produces an empty repositories section, so verbose output
        // keeps the same nesting.
        if (projectInfo.Repositories != null)
        {
          foreach (Repository repository in projectInfo.Repositories.OrderBy(r => r.RowInfo.Created))
          {
            // Deleted repositories are skipped, and the rest appear in creation order.
            if (!repository.IsDeleted)
            {
              writer.BeginSection(Resources.ProjectsRepositoryName);
              writer.WriteField(Resources.ProjectsIdName, repository.Id.ToString());
              writer.WriteField(Resources.ProjectsDescriptionName, repository.Description);
              writer.WriteField(Resources.ProjectsRepositoryConnectionTypeName, repository.Info.Type.ToString());
              writer.WriteField(Resources.ProjectsRepositoryHost, repository.Info.Host);
              writer.WriteField(Resources.ProjectRepositoryRemoteDirectory, repository.Info.RemoteDirectory);
              writer.WriteField(Resources.ProjectRepositoryWorkingDirectory, repository.WorkingDirectory);
              writer.EndSection();
            }
          }
        }

        writer.EndSection();

        writer.BeginSection(Resources.ProjectsUsersArrayName);
        // As with repositories, a null member list leaves an empty users section.
        if (projectInfo.Users != null)
        {          
          Dictionary<ProjectUser, User> usersInProject = new Dictionary<ProjectUser, User>();          
          foreach (ProjectUser projectUser in projectInfo.Users)
          {
            // The indexer throws KeyNotFoundException if a member's UserId has no matching
            // hierarchy user, and Add throws if the same ProjectUser key occurs twice.
            usersInProject.Add(projectUser, usersOfProject[projectUser.UserId]);
          }

          // Members are sorted by the full name of their matching user, not by id or role.
          foreach (var userInfo in from o in usersInProject orderby o.Value.FullName select o)
          {
            writer.BeginSection(Resources.ProjectsUserItemName);
            writer.WriteField(Resources.ProjectsUserId, userInfo.Key.UserId.ToString());
            writer.WriteField(Resources.ProjectsUserFullName, userInfo.Value.FullName);            
            writer.WriteField(Resources.ProjectsUserRole, userInfo.Key.Role.ToString());
            writer.EndSection();
          }
        }

        writer.EndSection();
      }

      writer.EndSection();
    }
  }
}
