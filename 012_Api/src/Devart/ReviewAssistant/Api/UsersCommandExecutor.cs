/*
 * Writes a report of every user that is not deleted, taken from the service's hierarchy data and
 * sorted by full name. ExecuteProtected fetches the data and returns the service result unchanged
 * on failure, before any output. On success it writes one section per user inside an outer section
 * and returns Ok. UsersParameters declares no options of its own, so this command has no
 * filtering.
 */
using System.Linq;
using Devart.ReviewAssistant.Api.Properties;
using Devart.ReviewAssistant.Contracts;

namespace Devart.ReviewAssistant.Api
{
  internal sealed class UsersCommandExecutor : CommandExecutorBase
  {
    private readonly UsersParameters parameters = new UsersParameters();

    public UsersCommandExecutor()
    {
    }

    protected override string CommandName
    {
      get { return Resources.UsersCommandName; }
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
      OperationResult operationResult = service.GetHierarchyData(login, filter, out hierarchyData);
      
      if (!operationResult.IsOk)
      {
        return operationResult;
      }

      writer.BeginDocument();

      writer.BeginSection(Resources.UsersCommandXmlArrayItem);
      foreach (var user in hierarchyData.Users.OrderBy(u => u.FullName))
      {
        // Deleted users are left out of the report rather than marked.
        if (!user.IsDeleted)
        {
          writer.BeginSection(Resources.UsersXmlArrayItem);
          writer.WriteField(Resources.UsersUserId, user.Id.ToString());
          writer.WriteField(Resources.UsersUserName, user.FullName);
          writer.WriteField(Resources.UsersUserEmail, user.Email);
          // The flag is written as the text of the bool, "True" or "False".
          writer.WriteField(Resources.UsersIsAdmin, user.IsAdmin.ToString());
          writer.EndSection();
        }
      }
     
      writer.EndSection();

      writer.EndDocument();
      return OperationResult.Ok;
    }
  }
}
