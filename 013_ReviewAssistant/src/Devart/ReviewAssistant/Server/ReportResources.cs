/*
 * The column titles the Reviews Status report (global ReportBuilder, built on Reporter) names as
 * Resources.Strings.*; ReportBuilder.cs aliases Resources to this class. No .resx of the server is in the
 * repository: each text is written from its key and from ReportBuilder's own comment on its columns
 * ("Project, Review, Assignees, Reviewers, Role, Waiting for, Last update").
 */
namespace Devart.ReviewAssistant.Server
{
  internal static class ReportResources
  {
    internal static class Strings
    {
      public const string ProjectColumnTitle = "Project";
      public const string ReviewColumnTitle = "Review";
      public const string AssigneesColumnTitle = "Assignees";
      public const string ReviewersColumnTitle = "Reviewers";
      public const string RoleColumnTitle = "Role";
      public const string WaitingForColumnTitle = "Waiting for";
      public const string LastUpdateColumnTitle = "Last update";
    }
  }
}
