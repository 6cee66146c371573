/*
 * Runs the review server as a Windows service. The constructor prepares culture and configuration.
 * OnStart then sets the license provider, loads the server settings and calls Initialize to check
 * the configured database before the web host starts. Database work goes through InTransaction,
 * which hands a new context to a callback and turns any exception into a logged false.
 * MigrateDatabase either copies an older SQLite file with an external tool between two schema
 * initializations, or seeds a default administrator into an empty database. Every startup and
 * shutdown result, failures included, goes to the event log.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.ServiceProcess;
using System.Data.SqlClient;
using System.Globalization;
using System.Reflection;
using Devart.ReviewAssistant.Data;
using Devart.Common;
using Devart.ReviewAssistant.Server;
using Devart.ReviewAssistant.Common;
using Resources = Devart.ReviewAssistant.Server.Resources;

public sealed class ReviewAssistantService2 : ServiceBase {
  private System.ComponentModel.IContainer components = null;

  /// <summary>
  /// These steps run in a fixed order: the culture check, then the status check, then
  /// InitializeComponent sets the service name, and AppConfig is initialized last.
  /// </summary>
  public ReviewAssistantService2() {
    AssertInvariantCulture();
    BuildInfo buildInfo = new AppConfiguration();
    buildInfo.CheckStatus();
    InitializeComponent();
    AppConfig.Initialize();
  }

  protected override void OnStart(string[] args) {
    // The handler is attached before anything else, so an exception that escapes any later code in
    // this domain still reaches the event log.
    AppDomain.CurrentDomain.UnhandledException += AppDomain_CurrentDomain_UnhandledException;
    try {
      // The license provider is handed over before Load runs on the same settings instance.
      ServerSettings.Instance.SetLicenseProvider(LicenseManager.GetLicenseHelper());
      ServerSettings.Instance.Load();
      // The host starts only when Initialize reports a usable database. Otherwise the service
      // stops itself and logs no start message.
      if (Initialize()) {
        ReviewAssistantService.StartHost(ServerSettings.Instance.Url, 30);
        EventLogger.WriteEntry(string.Format(Resources.Message_ServiceStarted, InstallInfoHelper.ReviewAssistantVersion));
      }
      else {
        this.Stop();
      }
    }
    catch (Exception ex) {
      // This stays empty unless the port was already taken. If the URL fails to parse, that error
      // is swallowed, so the startup failure is still logged, only without the port detail.
      string port = string.Empty;
      if (ex is AddressAlreadyInUseException) {
        try {
          Uri peerUri = new Uri(ServerSettings.Instance.Url);
          port = string.Format(Resources.Message_PortAlreadyInUse, peerUri.Port, peerUri.Scheme);
        }
        catch {
        }
      }
      EventLogger.WriteEntry(Resources.Message_ServiceFailedToStart, port, ex);
      this.Stop();
    }
  }

  protected override void OnStop() {
    try {
      ReviewAssistantService.StopHost();
      EventLogger.WriteEntry(Resources.Message_ServiceStopped);
    }
    catch (Exception ex) {
      EventLogger.WriteEntry(Resources.Message_ServiceFailedToStop, ex);
    }
  }

  private static void RenameFile(string fileName) {
    // The postfix is appended after the full name, so a file ending in .db keeps that extension
    // with the postfix after it. An existing file with the new name is deleted first, because
    // File.Move throws when the destination exists.
    string renamedFileName = fileName.Insert(fileName.Length, Resources.SQLiteDbObsoleteRenamePostfix);
    if (File.Exists(renamedFileName)) {
      File.Delete(renamedFileName);
    }
    File.Move(fileName, renamedFileName);
  }

  #region AssertInvariantCulture
  private void AssertInvariantCulture() {
    // A resource string is uppercased under the current culture and compared with its expected
    // uppercase form. Only when they differ is a non-public static CultureInfo field, named by a
    // resource, set to the invariant culture. If reflection finds no such field, nothing changes.
    if (Resources.InvariantCulture.ToUpper(CultureInfo.CurrentCulture) != Resources.InvariantCommand) {
      FieldInfo fieldInfo = typeof(CultureInfo).GetField(Resources.ReflectionTargetField,
        BindingFlags.NonPublic | BindingFlags.Static);
      if (fieldInfo != null) {
        fieldInfo.SetValue(null, CultureInfo.InvariantCulture);
      }
    }
  }
  #endregion

  private void AppDomain_CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
    // The thrown object need not be an Exception, so any other value is replaced by a generic
    // exception and the log entry always has one.
    Exception exception2Log = e.ExceptionObject as Exception;
    if (exception2Log == null) {
      exception2Log = new Exception(Devart.ReviewAssistant.Common.Resources.UnknownException);
    }
    EventLogger.WriteEntry(Resources.UnhandledExceptionMessage, exception2Log);
  }

  private void InitDatabase(ReviewAssistantContext dbContext) {
    DatabaseGuard.Init();

    // The seeded user has a fixed id and an encoded password. This path runs only for an empty
    // database that has no SQLite file to migrate.
    User adminUser = new User { Id = GuidHelper.FixedAdminId, Name = "admin", Password = PasswordEncodeHelper.EncodePassword("admin"), FullName = "Default administrator", IsAdmin = true, RowInfo = RowInfo.Now };
    dbContext.Users.Add(adminUser);
    dbContext.SaveChanges();
  }

  /// <summary>
  /// Each call creates its own context and disposes it afterwards. The callback is wrapped only in
  /// a catch, so any exception from it is logged and turned into false.
  /// </summary>
  private bool InTransaction(Action<ReviewAssistantContext> body) {
    using (ReviewAssistantContext dbContext = ReviewAssistantContext.Create()) {
      try {
        body(dbContext);
        return true;
      }
      catch (Exception ex) {
        EventLogger.WriteEntry(global::Devart.ReviewAssistant.Server.Resources.Message_ErrorDuringDatabaseConnecting, ex);
        return false;
      }
    }
  }

  private bool Initialize() {
    // Without a connection string nothing can be checked. An informational entry names the
    // expected local database file, and startup is abandoned.
    if (string.IsNullOrEmpty(ServerSettings.Instance.ConnectionString)) {
      string file = Path.Combine(ProductPaths.CommonAppDataFolder, ConnectionHelper.LocalDbName);
      string message = string.Format(CultureInfo.CurrentCulture, 
        Devart.ReviewAssistant.Server.Resources.COULD_NOT_FIND_FILE_0_, file);
      EventLogger.WriteEntry(message, EventLogEntryType.Information);
      return false;
    }

    // These are static settings on the context type, so they must be set before InTransaction
    // below creates any context.
    ReviewAssistantContext.ConnectionString = ServerSettings.Instance.ConnectionString;
    ReviewAssistantContext.CommandTimeout = ServerSettings.Instance.CommandTimeout;

    bool connected = false;
    bool needsToCheckOldInstallation = false;
    string sqlitedb = ServerSettings.Instance.SQLiteDatabase;

    // An existing database with tables only triggers the old-installation check. A missing Local
    // DB, or a server database that exists but has no tables, is migrated or seeded. A missing
    // non-Local DB throws, is logged, and leaves connected false.
    bool success = InTransaction((dbContext) => {
      bool databaseFileExists = dbContext.Database.Exists();
      bool isLocalDb = MsSqlDatabaseHelper.IsLocalDb(ReviewAssistantContext.ConnectionString);

      // if it's not SQLite/Local DB 
      if (!isLocalDb && !databaseFileExists) {
        throw new InvalidOperationException("Could not open the data source.");
      }
      else if (isLocalDb && !databaseFileExists) {
        // try to migrate database        
        needsToCheckOldInstallation = MigrateDatabase(sqlitedb, dbContext);
      }
      else if (!isLocalDb && !MsSqlDatabaseHelper.HasTables(ServerSettings.Instance.ConnectionString)) {
        needsToCheckOldInstallation = MigrateDatabase(sqlitedb, dbContext);
      }
      else {
        needsToCheckOldInstallation = true;
      }

      // This is reached only when no branch threw. A failed migration returns false above, which
      // skips the registry check but still lets the service start.
      connected = true;
    });

    if (needsToCheckOldInstallation) {
      string oldIndoFile = RegistryHelper.GetHKLM64StringValue(ProductPaths.RegistryKey, 
        Devart.ReviewAssistant.Common.Resources.RegistryKey_DataFolder);
      // The value is compared in lower case, so any casing matches. It is overwritten before
      // seeding, so a later start no longer sees that value and does not seed again.
      if (!string.IsNullOrEmpty(oldIndoFile) && oldIndoFile.ToLower() == "localserver") {
        RegistryHelper.SetHKLM64StringValue(ProductPaths.RegistryKey, 
          Devart.ReviewAssistant.Common.Resources.RegistryKey_DataFolder, 
            Devart.ReviewAssistant.Common.Resources.RegistryValue_Deprecated);

        InTransaction(InitDatabaseLocal);
      }
    }


    return connected;

  }


  bool MigrateDatabase(string sqlitedb, ReviewAssistantContext dbContext) {
    // sqlite
    if (File.Exists(sqlitedb)) {
      // The schema is first built with only the first migration before the tool copies the data
      // in. The full set of migrations is applied after a successful copy.
      ReviewAssistantContext.DatabaseInitializer.ApplyOnlyFirstMigration = true;
      dbContext.Database.Initialize(true);

      string programFilesFolder = ProductPaths.ProgramFilesAppFolder;
      string datax = Path.Combine(programFilesFolder, "datax.exe");

      // Both the SQLite path and the connection string are quoted, because either one can contain
      // spaces.
      string args = string.Format(
          CultureInfo.InvariantCulture,
          "-sqlite {0} -direction todevart {1} -overwrite",
          CommandLineHelper.GetQuotedPath(sqlitedb),
          CommandLineHelper.GetQuotedPath(ReviewAssistantContext.ConnectionString)
      );

      ProcessExecutorParameters param = new ProcessExecutorParameters {
        Path = datax,
        CommandStr = args
      };

      EventLogger.WriteEntry("Migrating sqlite database to Microsoft SQL Server");
      ProcessExecutor.Execute(param);
      // Exit code 0 counts as success: the SQLite file is renamed and the setting is cleared, so
      // later starts skip this branch. Any other code logs the tool's error output, applies the
      // full set of migrations and returns false.
      if (param.ErrorLevel == 0) {
        EventLogger.WriteEntry("Migration has finished");
        RenameFile(sqlitedb);
        ServerSettings.Instance.SQLiteDatabase = null;
      }
      else {
        EventLogger.WriteEntry("Migration failed! ", param.ErrorData, null);
        ReviewAssistantContext.DatabaseInitializer.ApplyOnlyFirstMigration = false;
        dbContext.Database.Initialize(true);
        return false;
      }

      ReviewAssistantContext.DatabaseInitializer.ApplyOnlyFirstMigration = false;
      dbContext.Database.Initialize(true);

    }
    else {
      // There is no SQLite file to copy from, so the empty database only gets the default
      // administrator.
      InitDatabase(dbContext);
    }

    return true;
  }

  protected override void Dispose(bool disposing) {
    if (disposing && (components != null)) {
      components.Dispose();
    }
    base.Dispose(disposing);
  }

  #region Component Designer generated code
  private void InitializeComponent() {
    this.ServiceName = "ReviewAssistant";
  }
  #endregion

  /// <summary>
  /// This is used for installations whose registry data-folder value still said localserver.
  /// </summary>
  private static void InitDatabaseLocal(ReviewAssistantContext dbContext) {
    DatabaseSeeder.SeedDatabase(dbContext);
  }
}
