namespace Devart.ReviewAssistant.Api.Properties
{
  /// <summary>
  /// Strings of the projects and users commands. Section and field names are XML element names too.
  /// </summary>
  internal static class Resources
  {
    /// <summary>
    /// Message: the server can't be reached.
    /// </summary>
    internal static string ConnectMessage
    {
      get { return "Cannot connect to the server."; }
    }

    /// <summary>
    /// Message: the login is refused.
    /// </summary>
    internal static string LoginMessage
    {
      get { return "Cannot log in to the server."; }
    }

    /// <summary>
    /// Name of the projects command.
    /// </summary>
    internal static string ProjectsCommandName
    {
      get { return "projects"; }
    }

    /// <summary>
    /// Section: the list of projects.
    /// </summary>
    internal static string ProjectsCommandXmlArrayItem
    {
      get { return "Projects"; }
    }

    /// <summary>
    /// Section: one project.
    /// </summary>
    internal static string ProjectsItemName
    {
      get { return "Project"; }
    }

    /// <summary>
    /// Field: identifier.
    /// </summary>
    internal static string ProjectsIdName
    {
      get { return "Id"; }
    }

    /// <summary>
    /// Field: project name.
    /// </summary>
    internal static string ProjectsProjectName
    {
      get { return "Name"; }
    }

    /// <summary>
    /// Section: the project's repositories.
    /// </summary>
    internal static string ProjectsRepositiriesArrayName
    {
      get { return "Repositories"; }
    }

    /// <summary>
    /// Section: one repository.
    /// </summary>
    internal static string ProjectsRepositoryName
    {
      get { return "Repository"; }
    }

    /// <summary>
    /// Field: repository description.
    /// </summary>
    internal static string ProjectsDescriptionName
    {
      get { return "Description"; }
    }

    /// <summary>
    /// Field: repository type.
    /// </summary>
    internal static string ProjectsRepositoryConnectionTypeName
    {
      get { return "Type"; }
    }

    /// <summary>
    /// Field: repository host.
    /// </summary>
    internal static string ProjectsRepositoryHost
    {
      get { return "Host"; }
    }

    /// <summary>
    /// Field: repository remote directory.
    /// </summary>
    internal static string ProjectRepositoryRemoteDirectory
    {
      get { return "RemoteDirectory"; }
    }

    /// <summary>
    /// Field: repository working directory.
    /// </summary>
    internal static string ProjectRepositoryWorkingDirectory
    {
      get { return "WorkingDirectory"; }
    }

    /// <summary>
    /// Section: the project's users.
    /// </summary>
    internal static string ProjectsUsersArrayName
    {
      get { return "Users"; }
    }

    /// <summary>
    /// Section: one project user.
    /// </summary>
    internal static string ProjectsUserItemName
    {
      get { return "User"; }
    }

    /// <summary>
    /// Field: user identifier.
    /// </summary>
    internal static string ProjectsUserId
    {
      get { return "Id"; }
    }

    /// <summary>
    /// Field: user full name.
    /// </summary>
    internal static string ProjectsUserFullName
    {
      get { return "FullName"; }
    }

    /// <summary>
    /// Field: user role in the project.
    /// </summary>
    internal static string ProjectsUserRole
    {
      get { return "Role"; }
    }

    /// <summary>
    /// Name of the users command.
    /// </summary>
    internal static string UsersCommandName
    {
      get { return "users"; }
    }

    /// <summary>
    /// Section: the list of users.
    /// </summary>
    internal static string UsersCommandXmlArrayItem
    {
      get { return "Users"; }
    }

    /// <summary>
    /// Section: one user.
    /// </summary>
    internal static string UsersXmlArrayItem
    {
      get { return "User"; }
    }

    /// <summary>
    /// Field: user identifier.
    /// </summary>
    internal static string UsersUserId
    {
      get { return "Id"; }
    }

    /// <summary>
    /// Field: user name.
    /// </summary>
    internal static string UsersUserName
    {
      get { return "Name"; }
    }

    /// <summary>
    /// Field: user e-mail.
    /// </summary>
    internal static string UsersUserEmail
    {
      get { return "Email"; }
    }

    /// <summary>
    /// Field: whether the user is an administrator.
    /// </summary>
    internal static string UsersIsAdmin
    {
      get { return "IsAdmin"; }
    }
  }
}
