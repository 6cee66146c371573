// Stand-in for the TFS client (Microsoft.TeamFoundation.Client.TswaClientHyperlinkService), written
// from the project's callers in 009_TeamFoundation. Not Microsoft's code. The real service asks the
// server where its web access lives; the stand-in's in-memory server has no web access.
using System;

namespace Microsoft.TeamFoundation.Client
{
  public class TswaClientHyperlinkService
  {
    private readonly TfsConnection connection;

    internal TswaClientHyperlinkService(TfsConnection connection)
    {
      this.connection = connection;
    }

    public Uri GetWorkItemEditorUrl(int workItemId)
    {
      throw connection.NotHeld("Team Foundation web access (work item " + workItemId + ")");
    }
  }
}
