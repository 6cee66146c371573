// Stand-in for the TFS client (Microsoft.TeamFoundation.Client.TfsConnection), written from the
// project's callers in 009_TeamFoundation. Not Microsoft's code. A connection reaches only a
// server started in this process with InMemoryTeamFoundationServer.Start; any other address
// fails with TeamFoundationServiceUnavailableException, since no real server can be contacted.
using System;
using System.Collections.Generic;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.VisualStudio.Services.Common;

namespace Microsoft.TeamFoundation.Client
{
  public abstract class TfsConnection : IServiceProvider, IDisposable
  {
    private readonly Uri uri;
    private readonly VssCredentials clientCredentials;
    private readonly LocalServerDataProvider serverDataProvider;
    private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

    protected TfsConnection(Uri uri, VssCredentials credentials)
    {
      if (uri == null)
        throw new ArgumentNullException("uri");
      this.uri = uri;
      clientCredentials = credentials ?? new VssCredentials();
      serverDataProvider = new LocalServerDataProvider(this);
    }

    public Uri Uri
    {
      get { return uri; }
    }

    public VssCredentials ClientCredentials
    {
      get { return clientCredentials; }
    }

    public IServerDataProvider ServerDataProvider
    {
      get { return serverDataProvider; }
    }

    public bool HasAuthenticated
    {
      get { return serverDataProvider.HasAuthenticated; }
    }

    public void Authenticate()
    {
      serverDataProvider.Authenticate();
    }

    public void EnsureAuthenticated()
    {
      serverDataProvider.EnsureAuthenticated();
    }

    public object GetService(Type serviceType)
    {
      if (serviceType == null)
        throw new ArgumentNullException("serviceType");
      lock (services)
      {
        object service;
        if (!services.TryGetValue(serviceType, out service))
        {
          service = CreateService(serviceType);
          if (service != null)
            services.Add(serviceType, service);
        }
        return service;
      }
    }

    public T GetService<T>()
    {
      return (T)GetService(typeof(T));
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        lock (services)
          services.Clear();
      }
    }

    internal InMemoryTeamFoundationServer Server
    {
      get
      {
        EnsureAuthenticated();
        return serverDataProvider.Server;
      }
    }

    internal string AuthorizedUserName
    {
      get { return serverDataProvider.AuthenticatedUserName; }
    }

    private object CreateService(Type serviceType)
    {
      if (serviceType == typeof(VersionControlServer))
      {
        var server = Server;
        return new VersionControlServer(this, server.VersionControl);
      }
      if (serviceType == typeof(IIdentityManagementService))
        return new InMemoryIdentityManagementService(this);
      if (serviceType == typeof(TfsTeamService))
        return new TfsTeamService(this);
      if (serviceType == typeof(TswaClientHyperlinkService))
        return new TswaClientHyperlinkService(this);
      return null;
    }

    internal TeamFoundationServiceUnavailableException NotHeld(string what)
    {
      return new TeamFoundationServiceUnavailableException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
        "{0} needs a Team Foundation Server at {1}; the stand-in TFS client keeps only version control and identities in memory and cannot contact a real server.",
        what, uri));
    }

    private sealed class LocalServerDataProvider : IServerDataProvider
    {
      private readonly TfsConnection connection;
      private InMemoryTeamFoundationServer server;
      private string authenticatedUserName;

      public LocalServerDataProvider(TfsConnection connection)
      {
        this.connection = connection;
      }

      public bool HasAuthenticated
      {
        get { return server != null && !server.IsStopped; }
      }

      public string AuthenticatedUserName
      {
        get { return authenticatedUserName; }
      }

      public InMemoryTeamFoundationServer Server
      {
        get { return server; }
      }

      public void Authenticate()
      {
        var found = InMemoryTeamFoundationServer.Find(connection.Uri);
        if (found == null)
          throw new TeamFoundationServiceUnavailableException(string.Format(System.Globalization.CultureInfo.InvariantCulture,
            "Cannot reach a Team Foundation Server at {0}: the stand-in TFS client cannot contact a real server; it reaches only servers started in this process with InMemoryTeamFoundationServer.Start.",
            connection.Uri));
        // The in-memory server keeps no accounts, so it has no password to check: the user is the
        // one the credentials name, or the Windows user for default credentials.
        authenticatedUserName = GetUserName(connection.ClientCredentials);
        server = found;
      }

      public void EnsureAuthenticated()
      {
        if (!HasAuthenticated)
          Authenticate();
      }

      private static string GetUserName(VssCredentials credentials)
      {
        var serviceIdentity = credentials == null ? null : credentials.Federated as VssServiceIdentityCredential;
        if (serviceIdentity != null && !string.IsNullOrEmpty(serviceIdentity.UserName))
          return serviceIdentity.UserName;
        return Environment.UserName;
      }
    }
  }
}
