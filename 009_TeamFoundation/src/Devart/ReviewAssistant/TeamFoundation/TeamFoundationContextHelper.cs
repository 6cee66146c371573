/*
 * Resolves the team project collection, and optionally the team project, that the host's current
 * Team Foundation context points at. The shorter overload calls the full one and discards the
 * project, and a service-unavailable failure is rethrown as VCException.
 */
using System;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.VersionControl.Client;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant.TeamFoundation
{
  public static class TeamFoundationContextHelper
  {
    public static TfsTeamProjectCollection GetCurrentTeamProjectCollection(IServiceProvider serviceProvider, bool throwError)
    {
      TeamProject currentProject;
      return GetCurrentTeamProjectCollection(serviceProvider, out currentProject, throwError);
    }

    /// <summary>
    /// With throwError false, a missing service, context or collection yields null instead of an
    /// exception.
    /// </summary>
    public static TfsTeamProjectCollection GetCurrentTeamProjectCollection(IServiceProvider serviceProvider, out TeamProject currentProject, bool throwError)
    {
      TfsTeamProjectCollection tfsCollection = null;
      try
      {
        // Set before the first throw so the out parameter is defined on every normal return.
        currentProject = null;

        if (serviceProvider == null)
          throw new ArgumentNullException("serviceProvider");

        var tfsContextManager = (ITeamFoundationContextManager)serviceProvider.GetService(typeof(ITeamFoundationContextManager));
        if (tfsContextManager != null)
        {
          var tfsContext = tfsContextManager.CurrentContext;
          if (tfsContext != null && tfsContext.HasCollection)
          {
            tfsCollection = tfsContext.TeamProjectCollection;
            // The collection can be returned with currentProject still null if the context has no
            // project name or version control cannot resolve it.
            if (tfsCollection != null && tfsContext.HasTeamProject)
            {
              var versionControlServer = tfsCollection.GetService(typeof(VersionControlServer)) as VersionControlServer;
              if (versionControlServer != null)
                currentProject = versionControlServer.TryGetTeamProject(tfsContext.TeamProjectName);
            }
          }
        }
        if (throwError && tfsCollection == null)
          throw new InvalidOperationException("Cannot obtain Team Foundation project information");
      }
      catch (TeamFoundationServiceUnavailableException e)
      {
        // The original exception stays attached as the inner exception; the other exceptions
        // thrown above pass through unchanged.
        throw new VCException(e.Message, e);
      }
      return tfsCollection;
    }
  }
}
