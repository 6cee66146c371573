// Stand-in for the TFS client (Microsoft.TeamFoundation.Client.IServerDataProvider), written from
// the project's callers in 009_TeamFoundation. Not Microsoft's code.
namespace Microsoft.TeamFoundation.Client
{
  public interface IServerDataProvider
  {
    bool HasAuthenticated { get; }

    string AuthenticatedUserName { get; }

    void Authenticate();

    void EnsureAuthenticated();
  }
}
