/*
 * Messages and button texts of the TFS import and the revision provider, under the two class names
 * the code uses (Strings and UIStrings). The .resx files behind them are not in the repository; the
 * texts are written from the names.
 */
namespace Devart.ReviewAssistant.TeamFoundation
{
  /// <summary>
  /// Messages of the TFS integration.
  /// </summary>
  internal static class Strings
  {
    internal static string SelectProjectHowToImportUsers
    {
      get { return "How should the users of the selected Team Foundation Server projects be imported?"; }
    }

    internal static string ImportProjectsDialogTitle
    {
      get { return "Import Projects from Team Foundation Server"; }
    }

    /// <summary>
    /// The text of the project picker's accept button.
    /// </summary>
    internal static string ImportProjectsDialogInfo
    {
      get { return "Import"; }
    }

    internal static string ConnectionToTfsError
    {
      get { return "Cannot connect to Team Foundation Server."; }
    }

    internal static string TfsRevisionProviderServiceProviderIsNotInitialized
    {
      get { return "The service provider of the TFS revision provider is not set."; }
    }

    internal static string TfsRevisionProviderContextIsEmpty
    {
      get { return "context"; }
    }

    internal static string WorkItemDetailsWorkItemIsNotInitialized
    {
      get { return "workItem"; }
    }
  }

  /// <summary>
  /// Button texts of the question the TFS project import asks.
  /// </summary>
  internal static class UIStrings
  {
    /// <summary>
    /// Passed as the text of the question's Cancel button, which ends the import.
    /// </summary>
    internal static string AutoSelectUsersFromSelectedProjectsQuestion
    {
      get { return "Cancel"; }
    }

    internal static string AutoSelectUsersFromSelectedProjects
    {
      get { return "Import users of the selected projects"; }
    }

    internal static string DoNotImportUsers
    {
      get { return "Do not import users"; }
    }
  }
}
