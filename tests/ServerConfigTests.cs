using System;
using System.IO;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Server;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// The settings path of the server configuration window (014): its OK sets ServerSettings.Instance.ConnectionString,
  /// which saves the server's settings file; the server's start loads that file into a settings object of its own.
  /// The file is the real one (ProductPaths.CommonAppDataFolder, /usr/share/Devart/ReviewAssistant under Mono, which
  /// the code offers no way to move), so the test puts it back as it was.
  /// </summary>
  public class ServerConfigTests
  {
    [Fact]
    public void ConnectionStringSavedByTheWindowIsLoadedByTheServer()
    {
      string file = Path.Combine(ProductPaths.CommonAppDataFolder, ProductNames.ServerConfig);
      byte[] saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
      string savedConnectionString = ServerSettings.Instance.ConnectionString;
      try
      {
        // The window's LoadSettings.
        ServerSettings.Instance.Load();

        // OK with "External database": SaveSettings takes the text box's string.
        const string external = "Data Source=dbhost;Initial Catalog=ReviewAssistant;User ID=ra;Password=ra;";
        ServerSettings.Instance.ConnectionString = external;
        Assert.Equal(external, LoadAsTheServerDoes().ConnectionString);

        // OK with "SQL Server LocalDB": SaveSettings builds the string from the provider's format.
        var provider = new global::ProductInfo();
        provider.SetRegistryValueName("MSSQLLocalDB");
        string local = String.Format(provider.DbConnectionStringFormat, provider.GetRegistryValueName(),
          Path.Combine(ProductPaths.CommonAppDataFolder, MsSqlDatabaseHelper.LocalDbFileName));
        ServerSettings.Instance.ConnectionString = local;
        ServerSettings loaded = LoadAsTheServerDoes();
        Assert.Equal(local, loaded.ConnectionString);
        Assert.True(MsSqlDatabaseHelper.IsLocalDb(loaded.ConnectionString));

        // A settings file the server can't read is left as it is, not saved over with the defaults.
        File.WriteAllText(file, "not settings");
        Assert.ThrowsAny<Exception>(() => LoadAsTheServerDoes());
        Assert.Equal("not settings", File.ReadAllText(file));
      }
      finally
      {
        ServerSettings.Instance.ConnectionString = savedConnectionString;
        if (saved != null)
          File.WriteAllBytes(file, saved);
        else if (File.Exists(file))
          File.Delete(file);
      }
    }

    // The server loads the settings file once at its start; a new settings object stands for its own Instance.
    private static ServerSettings LoadAsTheServerDoes()
    {
      var settings = new ServerSettings();
      settings.Load();
      return settings;
    }
  }
}
