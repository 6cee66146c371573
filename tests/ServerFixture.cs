using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Text;
using System.Threading;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using MySql.Data.MySqlClient;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// The real server (013) started once for the test classes of the "Server" collection, as the README starts it:
  /// its exe under Mono with -console, on a fresh database of its own on the MariaDB that .ci/run starts
  /// (RA_TEST_DB names the server and user) and its URL on 127.0.0.1 (port RA_TEST_SERVER_PORT, or a free one).
  /// The server reads its settings from its settings file (ProductPaths.CommonAppDataFolder, which the code offers
  /// no way to move): the fixture writes it and puts the old one back when it is done.
  /// </summary>
  public sealed class ServerFixture : IDisposable
  {
    /// <summary>
    /// The default administrator the server creates on an empty database; his password is his login.
    /// </summary>
    public const string AdminLogin = "Administrator";

    private readonly string settingsFile = Path.Combine(ProductPaths.CommonAppDataFolder, ProductNames.ServerConfig);
    private readonly byte[] savedSettings;
    private readonly string serverConnectionString;
    private readonly StringBuilder output = new StringBuilder();
    private readonly string extraSettings;
    private Process process;

    public ServerFixture()
      : this(null)
    {
    }

    /// <summary>
    /// A server whose settings file also holds the extra elements (XML inside ServerSettings, e.g. the mail settings).
    /// </summary>
    internal ServerFixture(string extraSettings)
    {
      this.extraSettings = extraSettings;
      var builder = new MySqlConnectionStringBuilder(Environment.GetEnvironmentVariable("RA_TEST_DB") ?? "server=127.0.0.1;database=ra_test;user id=ra;password=ra");
      DatabaseName = builder.Database + "_server_" + Process.GetCurrentProcess().Id;
      builder.Database = DatabaseName;
      // Without it MySql.Data drops the password from an opened connection's string, and the initializer's
      // migrator (which copies that string) cannot read the migration history on the server's second start.
      builder.PersistSecurityInfo = true;
      ConnectionString = builder.ConnectionString;
      builder.Database = string.Empty;
      serverConnectionString = builder.ConnectionString;
      DropDatabase();
      ExecuteSql("CREATE DATABASE `" + DatabaseName + "`");

      string port = Environment.GetEnvironmentVariable("RA_TEST_SERVER_PORT");
      savedSettings = File.Exists(settingsFile) ? File.ReadAllBytes(settingsFile) : null;
      WriteSettings(string.IsNullOrEmpty(port) ? GetFreePort() : int.Parse(port));

      // The server runs until it is ended: end it with the test run even when the fixture is not disposed.
      AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
      Start();
    }

    /// <summary>
    /// The service URL (the help endpoint); the contract endpoint is BindingHelper.GetContractUrl(Url).
    /// </summary>
    public string Url { get; private set; }

    public string DatabaseName { get; private set; }

    /// <summary>
    /// The server's connection string (its database).
    /// </summary>
    public string ConnectionString { get; private set; }

    /// <summary>
    /// The server's console output so far (its log).
    /// </summary>
    public string Output
    {
      get { lock (output) return output.ToString(); }
    }

    /// <summary>
    /// A login as the client sends it (the password encoded).
    /// </summary>
    public static LoginInfo Login(string userName, string password)
    {
      return new LoginInfo { UserName = userName, Password = PasswordEncodeHelper.EncodePassword(password) };
    }

    public LoginInfo AdminLoginInfo
    {
      get { return Login(AdminLogin, AdminLogin); }
    }

    /// <summary>
    /// A channel to the contract endpoint with the binding the clients use (BindingHelper); close it with CloseChannel.
    /// </summary>
    public IReviewAssistantService CreateChannel()
    {
      var factory = new ChannelFactory<IReviewAssistantService>(BindingHelper.CreateBinding(false),
        new EndpointAddress(BindingHelper.GetContractUrl(Url)));
      return factory.CreateChannel();
    }

    public static void CloseChannel(IReviewAssistantService channel)
    {
      var communicationObject = (ICommunicationObject)channel;
      try
      {
        communicationObject.Close();
      }
      catch (CommunicationException)
      {
        communicationObject.Abort();
      }
      catch (TimeoutException)
      {
        communicationObject.Abort();
      }
    }

    /// <summary>
    /// The answer of a plain HTTP GET of the service URL.
    /// </summary>
    public string GetHelp()
    {
      var request = (HttpWebRequest)WebRequest.Create(Url);
      request.KeepAlive = false;
      request.Timeout = 10000;
      using (var response = request.GetResponse())
      using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
        return reader.ReadToEnd();
    }

    /// <summary>
    /// Stops the server process and starts it again on the same database. It listens on another port: under Mono
    /// the old port cannot be bound again while the connections the old process closed wait out their TIME_WAIT.
    /// </summary>
    public void Restart()
    {
      Stop();
      WriteSettings(GetFreePort());
      Start();
    }

    public void ExecuteSql(string sql)
    {
      using (var connection = new MySqlConnection(serverConnectionString))
      using (var command = new MySqlCommand(sql, connection))
      {
        connection.Open();
        command.ExecuteNonQuery();
      }
    }

    public object QueryScalar(string sql)
    {
      using (var connection = new MySqlConnection(ConnectionString))
      using (var command = new MySqlCommand(sql, connection))
      {
        connection.Open();
        return command.ExecuteScalar();
      }
    }

    public void Dispose()
    {
      AppDomain.CurrentDomain.ProcessExit -= OnProcessExit;
      Stop();
      if (savedSettings != null)
        File.WriteAllBytes(settingsFile, savedSettings);
      else if (File.Exists(settingsFile))
        File.Delete(settingsFile);
      MySqlConnection.ClearAllPools();
      DropDatabase();
    }

    // MySql.Data 6.9.5 fails on the warning of DROP DATABASE IF EXISTS for a database that is not there.
    private void DropDatabase()
    {
      using (var connection = new MySqlConnection(serverConnectionString))
      using (var command = new MySqlCommand("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = @name", connection))
      {
        command.Parameters.AddWithValue("@name", DatabaseName);
        connection.Open();
        if (Convert.ToInt64(command.ExecuteScalar()) == 0)
          return;
      }
      ExecuteSql("DROP DATABASE `" + DatabaseName + "`");
    }

    private void OnProcessExit(object sender, EventArgs e)
    {
      Stop();
    }

    private void WriteSettings(int port)
    {
      Url = string.Format("http://127.0.0.1:{0}/ra/server/", port);
      Directory.CreateDirectory(ProductPaths.CommonAppDataFolder);
      File.WriteAllText(settingsFile, string.Format(
        "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<ServerSettings>\n  <Url>{0}</Url>\n  <ConnectionString>{1}</ConnectionString>\n{2}</ServerSettings>\n",
        Url, ConnectionString, extraSettings), Encoding.UTF8);
    }

    private void Start()
    {
      string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReviewAssistant.Server.exe");
      var startInfo = new ProcessStartInfo("mono", "\"" + exe + "\" -console")
      {
        UseShellExecute = false,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
        WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
      };
      startInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
      process = new Process { StartInfo = startInfo };
      process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
      process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
      process.Start();
      process.BeginOutputReadLine();
      process.BeginErrorReadLine();

      DateTime deadline = DateTime.Now.AddSeconds(90);
      while (true)
      {
        if (process.HasExited)
          throw new InvalidOperationException("The server exited with " + process.ExitCode + ":\n" + Output);
        try
        {
          GetHelp();
          return;
        }
        catch (WebException)
        {
          if (DateTime.Now > deadline)
            throw new TimeoutException("The server does not answer at " + Url + ":\n" + Output);
          Thread.Sleep(500);
        }
      }
    }

    private void Stop()
    {
      if (process == null)
        return;
      if (!process.HasExited)
      {
        process.Kill();
        process.WaitForExit(10000);
      }
      process.Dispose();
      process = null;
    }

    private static int GetFreePort()
    {
      var listener = new TcpListener(IPAddress.Loopback, 0);
      listener.Start();
      int port = ((IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }
  }

  /// <summary>
  /// The test classes that use the started server: [Collection(ServerCollection.Name)].
  /// </summary>
  [CollectionDefinition(Name)]
  public sealed class ServerCollection : ICollectionFixture<ServerFixture>
  {
    public const string Name = "Server";
  }
}
