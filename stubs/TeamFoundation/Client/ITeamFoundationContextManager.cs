// Stand-in for the TFS client (Microsoft.TeamFoundation.Client.ITeamFoundationContextManager and
// ITeamFoundationContext, which Visual Studio's Team Explorer provides as a service), written from
// the project's callers in 009_TeamFoundation. Not Microsoft's code.
namespace Microsoft.TeamFoundation.Client
{
  public interface ITeamFoundationContextManager
  {
    ITeamFoundationContext CurrentContext { get; }
  }

  public interface ITeamFoundationContext
  {
    bool HasCollection { get; }

    TfsTeamProjectCollection TeamProjectCollection { get; }

    bool HasTeamProject { get; }

    string TeamProjectName { get; }
  }
}
