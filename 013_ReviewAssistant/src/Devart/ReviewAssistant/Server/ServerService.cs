/*
 * Runs the review server as a Windows service. The constructor patches culture handling,
 * initializes licensing and checks validity before the service starts. OnStart loads server
 * settings, prepares the database through InitializeDatabase and opens the service endpoint only
 * if that returns true; otherwise, or on any exception, it logs and stops the service.
 * InitializeDatabase points ReviewAssistantContext at the configured connection, runs its checks
 * through ContextCall, which logs failures and swallows them, and may create a default admin or
 * demo users.
 */
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.ServiceModel;
using System.ServiceProcess;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  public sealed partial class ServerService : ServiceBase
  {
    #region Fields

    private IContainer components;

    #endregion

    #region Constructors

    public ServerService()
    {
      // Runs first so that the culture patch is in place before licensing and component setup.
      FixBacklashExceptionGettingBadRegionalSettings();

      new LicenseInitializer().Initialize();

      InitializeComponent();

      Verifier.IsValid();
    }

    #endregion

    #region Methods

    protected override void OnStart(string[] args)
    {
      EventLogger.WriteEntry(Resources.ServerServiceStarting);

      // Logs any unhandled exception; when the thrown object is not an Exception, a placeholder
      // exception is logged instead.
      AppDomain.CurrentDomain.UnhandledException += delegate(object sender, UnhandledExceptionEventArgs e)
      {
        Exception exception = e.ExceptionObject as Exception;
        if (exception == null)
          exception = new Exception(ExceptionMessages.ExceptionObjectIsNull);

        EventLogger.WriteEntry(Resources.LogServiceUnhandledException, exception);
      };

      try
      {
        ServerSettings.Instance.SetLicenseProvider(Factory.Default.CreateLicenseHelper());
        ServerSettings.Instance.Load();

        // If the database is not usable the endpoint is never opened and the service stops itself.
        if (InitializeDatabase())
        {
          ReviewAssistantService.Open(ServerSettings.Instance.Url, 30);
          EventLogger.WriteEntry(Resources.LogSuccessfullyStartedService);
        }
        else
          Stop();
      }
      catch (Exception exception)
      {
        string url = string.Empty;
        // For a port conflict the log entry adds the port and scheme parsed from the configured
        // URL; if that URL cannot be parsed, the detail stays empty.
        if (exception is AddressAlreadyInUseException)
        {
          try
          {
            var uri = new Uri(ServerSettings.Instance.Url);
            url = string.Format(Resources.LogServiceStartingErrorDetails, uri.Port, uri.Scheme);
          }
          catch
          {
          }
        }

        EventLogger.WriteEntry(Resources.LogServiceStartingError, url, exception);
        Stop();
      }
    }

    protected override void OnStop()
    {
      try
      {
        // Any error while closing is logged and not rethrown, so stopping always completes.
        ReviewAssistantService.Close();
        EventLogger.WriteEntry(Resources.LogSuccessfullyStoppedService);
      }
      catch (Exception e)
      {
        EventLogger.WriteEntry(Resources.LogServiceStoppingError, e);
      }
    }

    private static void BackupOldData(string file)
    {
      // Inserting at the end appends BackupSuffix to the file name.
      var renamed = file.Insert(file.Length, BackupSuffix);
      //if backup exists => delete it
      if (File.Exists(renamed))
        File.Delete(renamed);

      //rename file to backup
      File.Move(file, renamed);
    }

    private void FixBacklashExceptionGettingBadRegionalSettings()
    {
      // Only when upper-casing the invariant name under the current culture does not give the
      // expected constant, a non-public static CultureInfo field is set to InvariantCulture
      // through reflection; if the field is not found, nothing changes.
      if (CultureConstants.InvariantName.ToUpper(CultureInfo.CurrentCulture) != CultureConstants.InvariantCulture)
      {
        FieldInfo info =
          typeof(CultureInfo).GetField(CultureConstants.InvariantCultureFix,
            BindingFlags.NonPublic | BindingFlags.Static);
        if (info != null)
          info.SetValue(null, CultureInfo.InvariantCulture);
      }
    }

    /// <summary>
    /// Runs only on an empty Users table; TrialChecker.Check runs before the admin with the fixed
    /// id is added and saved.
    /// </summary>
    private void CreateDefaultAdminIfNeeded(ReviewAssistantContext context)
    {
      if (context.Users.Count() > 0)
        return;

      TrialChecker.Check();

      var user = new User
        {
          Id = GuidHelper.FixedAdminId,
          Name = DefaultValues.AdminLogin,
          Password = PasswordEncodeHelper.EncodePassword(DefaultValues.AdminLogin),
          FullName = DefaultValues.FullName,
          IsAdmin = true,
          RowInfo = RowInfo.Now
        };
      context.Users.Add(user);
      context.SaveChanges();
    }

    /// <summary>
    /// Creates and disposes a context per call; an exception from the action is logged as a
    /// database format error and reported as false.
    /// </summary>
    private bool ContextCall(Action<ReviewAssistantContext> action)
    {
      using (ReviewAssistantContext context = ReviewAssistantContext.Create())
      {
        try
        {
          action(context);
          return true;
        }
        catch (Exception exception)
        {
          EventLogger.WriteEntry(Resources.DatabaseFormatError, exception);
          return false;
        }
      }
    }

    private bool InitializeDatabase()
    {
      bool databaseChecked = false;
      bool dataOld = false;

      // An empty connection string is logged as information with the expected database file path
      // and fails initialization.
      if (String.IsNullOrEmpty(ServerSettings.Instance.ConnectionString))
      {
        string dbPath = Path.Combine(ProductPaths.CommonAppDataFolder, ServerSettings.DatabaseFile);
        EventLogger.WriteEntry(string.Format(Resources.LogSettingsDataIsWrong, dbPath),
          EventLogEntryType.Information);
        return false;
      }

      // These static settings must be set before ContextCall creates any context.
      ReviewAssistantContext.ConnectionString = ServerSettings.Instance.ConnectionString;
      ReviewAssistantContext.CommandTimeout = ServerSettings.Instance.CommandTimeout;

      // The return value of ContextCall is not used here; the result comes from databaseChecked,
      // which stays false when the action throws.
      ContextCall(context =>
        {
          bool isLocalDb = MsSqlDatabaseHelper.IsLocalDb(ReviewAssistantContext.ConnectionString);
          bool databaseExists = context.Database.Exists();
          // LocalDB is exempt from this check. For any other server a missing database leads to an
          // open attempt: a SqlException is handled and still counts as checked, while any other
          // failure, or a successful open, throws InvalidOperationException, which ContextCall
          // logs.
          if (!isLocalDb && !databaseExists)
          {
            Exception innerException = null;
            try
            {
              context.Database.Connection.Open();
            }
            catch (Exception exception)
            {
              if (exception is SqlException)
              {
                databaseChecked = true;
                ServiceUtils.HandleError(context, Resources.LogDatabaseConnectionError, exception, DateTimeHelper.Now);
                return;
              }
              innerException = exception;
            }
            throw new InvalidOperationException(Resources.LogDatabaseDoesNotExist, innerException);
          }

          CreateDefaultAdminIfNeeded(context);
          dataOld = context.Database.Exists();
          databaseChecked = true;
        });

      if (dataOld)
      {
        string val = null;
        try
        {
          val = RegistryHelper.GetHKLM64StringValue(ProductPaths.RegistryKey, RegistryKeyNames.MsSqlDbType);
        }
        catch (DllNotFoundException)
        {
          // advapi32 is not there under Mono: no installer has written the value (the demo data is for a LocalDB install).
        }
        // The registry type is switched to Express before the demo users are generated, so later
        // starts no longer match the LocalDB type and skip this block, even if the generation
        // fails.
        if (!String.IsNullOrEmpty(val) && val.ToLower() == MsSqlDatabaseHelper.LocalDbKeyType)
        {
          RegistryHelper.SetHKLM64StringValue(ProductPaths.RegistryKey, RegistryKeyNames.MsSqlDbType,
            MsSqlDatabaseHelper.ExpressDbKeyType);
          ContextCall(context => {
            DemoCreator.GenerateDemoUsers(context);
          });
        }
      }

      return databaseChecked;
    }

    /// <summary>
    /// Releases the designer container, if any, before the base service cleanup.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();

      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      ServiceName = ServiceConstants.ServiceName;
    }

    #endregion
  }
}
