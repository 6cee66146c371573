/*
 * Configures where the server stores its data: either a local embedded database or a user-entered
 * SQL Server connection string. The constructor loads the saved settings into the radio buttons
 * and the text box, then places the window relative to the parent process's main window. The Test
 * button opens the typed connection and runs a probe query. OK checks a custom connection first,
 * or asks whether to keep it anyway, then stops the service, writes the connection string,
 * launches setup and closes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.IO;
using System.Data.SqlClient;
using Devart.ReviewAssistant.Common;
using Devart.Common;
using Devart.ReviewAssistant.Server;
using Devart.ReviewAssistant.ReviewAssistantServerConfig.Properties;
using System.Diagnostics;

namespace ServerConfigUI
{
  /// <summary>
  /// Interaction logic for ServerConfigWindow.xaml
  /// </summary>
  public sealed partial class ServerConfigWindow : Window
  {
    /// <summary>
    /// Points at the shared ServerSettings instance once LoadSettings succeeds, and SaveSettings
    /// reads the current connection string from it; it stays null if loading threw before the
    /// assignment.
    /// </summary>
    private ServerSettings fServerSettings;

    public ServerConfigWindow()
    {
      // InitializeComponent must run first because LoadSettings reads and writes the named
      // controls it creates.
      InitializeComponent();
      LoadSettings();
      SetWindowPosition();
    }

    #region APIHook

    /// <summary>
    /// Shows the wait cursor while the action runs; the finally block puts back the previous
    /// override cursor even if the action throws, so nested calls unwind correctly.
    /// </summary>
    static public void RunWithWaitCursor(Action act)
    {
      Cursor prevVal = Mouse.OverrideCursor;
      Mouse.OverrideCursor = Cursors.Wait;
      try
      {
        act();
      }
      finally
      {
        Mouse.OverrideCursor = prevVal;
      }
    }

    #endregion

    private void SetWindowPosition()
    {
      // The search runs only if a parent process is found; otherwise the window is centered on
      // screen.
      Process parentProcess = ProcessHelper.GetParentProcess(Process.GetCurrentProcess());
      // parentProcess is Configure tool
      if (parentProcess != null)
      {
        IntPtr mainAppWindowHandle = IntPtr.Zero;
        foreach (ProcessThread thread in parentProcess.Threads)
        {
          // The callback returns false to stop enumerating at the first window whose class name
          // equals MainWindowClass, and true to keep searching.
          UnsafeNativeMethods.EnumThreadWindows(thread.Id, delegate(IntPtr wnd, IntPtr lParam)
            {
              StringBuilder sb = new StringBuilder(256);
              UnsafeNativeMethods.GetClassName(wnd, sb, sb.Capacity);
              string className = sb.ToString();
              if (className == MainWindowClass)
              {
                mainAppWindowHandle = wnd;
                return false;
              }
              else
                return true;
            }, IntPtr.Zero);
        }

        if (mainAppWindowHandle != IntPtr.Zero)
        {
          NativeMethods.RECT parentRect = new NativeMethods.RECT();

          if (UnsafeNativeMethods.GetWindowRect(mainAppWindowHandle, ref parentRect))
          {
            // Offsets the dialog 80 units down and right from the parent's corner; a parent at
            // left 100, top 50 puts the dialog at 180, 130.
            this.Left = parentRect.left + 80;
            this.Top = parentRect.top + 80;
          }
          return;
        }
      }

      //set default position
      WindowStartupLocation = WindowStartupLocation.CenterScreen;
    }

    private void LoadSettings()
    {
      try
      {
        ServerSettings.Instance.Load();
        fServerSettings = ServerSettings.Instance;
        if (fServerSettings == null)
        {
          MessageBox.Show(Strings.FailedToReadSettingsOfService, Resources2.GetResourceString(), MessageBoxButton.OK, MessageBoxImage.Error);
          return;
        }
        // An empty or missing saved string counts as no user choice, so the local database becomes
        // the default.
        bool userDbSettingsExist = !String.IsNullOrEmpty(fServerSettings.ConnectionString);
        // Without an installed provider the local option is disabled and unchecked, so the check
        // at 118 falls through to the external option.
        if (ProductCatalog.FindInstalledProduct() == null)
        {
          LocalDbRadio.IsEnabled = false;
          LocalDbRadio.IsChecked = false;
          LocalDbRadio.Content += " (SQL Server Provider is not accessible)";
        }
        else
          LocalDbRadio.IsChecked = !userDbSettingsExist || MsSqlDatabaseHelper.IsLocalDb(fServerSettings.ConnectionString);

        // Exactly one radio ends up checked: external whenever local is not.
        if (!LocalDbRadio.IsChecked.Value)
          CustomConnectionRadio.IsChecked = true;

        // The text box shows the saved string only when it is a non-local one; for example, an
        // empty saved string selects local and fills in the default string.
        if (userDbSettingsExist && !MsSqlDatabaseHelper.IsLocalDb(fServerSettings.ConnectionString))
          ConnectionStringBox.Text = fServerSettings.ConnectionString;
        else
          ConnectionStringBox.Text = Strings.DefaultConnectionString;
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, Resources2.GetResourceString(), MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private void SaveSettings()
    {
      try
      {
        // The service is stopped before the new connection string is written.
        ProductCatalog.StopService();
        // save settings
        bool needLocalDbMigration;

        // The local string is rebuilt only when the current one is not already local, so an
        // existing local configuration is kept unchanged.
        if (LocalDbRadio.IsChecked.Value && !MsSqlDatabaseHelper.IsLocalDb(fServerSettings.ConnectionString))
        {
          // local database selected
          ProductInfo localDbProvider = ProductCatalog.FindInstalledProduct();
          if (localDbProvider == null)
          {
            MessageBox.Show(Strings.SqlServerLocalDbNotInstalled, Resources2.GetResourceString(), MessageBoxButton.OK, MessageBoxImage.Error);
            return;
          }
          // Fills the provider's format with its registry value name and the database file path
          // under the common application data folder.
          ServerSettings.Instance.ConnectionString = String.Format(localDbProvider.DbConnectionStringFormat, localDbProvider.GetRegistryValueName(), System.IO.Path.Combine(ProductPaths.CommonAppDataFolder, MsSqlDatabaseHelper.LocalDbFileName));
        }
        else if (CustomConnectionRadio.IsChecked.Value)
          // external db selected
          ServerSettings.Instance.ConnectionString = ConnectionStringBox.Text;

        if ((MsSqlDatabaseHelper.IsLocalDb(fServerSettings.ConnectionString) && !MsSqlDatabaseHelper.IsDatabaseExist(fServerSettings.ConnectionString)) ||
          !MsSqlDatabaseHelper.HasTables(fServerSettings.ConnectionString))
          needLocalDbMigration = true;
        else
          needLocalDbMigration = false;

        // Setup is launched only after the connection string has been assigned; the window then
        // closes, while any exception leaves it open with an error message.
        ProductCatalog.LaunchSetup();
        Close();
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, Resources2.GetResourceString(), MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    private void btnTest_Click(object sender, RoutedEventArgs e)
    {
      RunWithWaitCursor(TestLocalDbSettings);
    }

    private void TestConnection(SqlConnection connection)
    {
      // ExecuteScalar returns the first column of the first row; if the table is missing it throws
      // here, outside the try, and the caller's handler reports it.
      using (SqlCommand command = new SqlCommand(String.Format("select 1 from {0}", Strings.ConnectionTestTableName), connection))
      {
        bool testSuccessfull;
        object tableExist = command.ExecuteScalar();
        try
        {
          // An empty table yields null, which converts to 0, so the test fails with
          // ConnectionTestFailed.
          testSuccessfull = Convert.ToInt32(tableExist) == 1;
        }
        catch
        {
          testSuccessfull = false;
        }
        if (!testSuccessfull)
          throw new InvalidOperationException(Strings.ConnectionTestFailed);
      }
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
      this.Close();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // Opens the link with the shell's default handler; marking the event handled stops any
      // further navigation handling.
      Process.Start(e.Uri.AbsoluteUri);
      e.Handled = true;
    }

    private void btnApply_Click(object sender, RoutedEventArgs e)
    {
      // A local choice, or an unset radio state, goes directly to SaveSettings without any
      // connection test.
      if (CustomConnectionRadio.IsChecked.HasValue)
      {
        if (CustomConnectionRadio.IsChecked.Value)
        {
          RunWithWaitCursor(() =>
          {
            try
            {
              SqlConnection connection = new SqlConnection(ConnectionStringBox.Text);
              using (connection)
              {
                connection.Open();
                // A database that already has tables and fails CheckFirstMigration is refused with
                // an error, and nothing is saved.
                if (MsSqlDatabaseHelper.HasTables(ConnectionStringBox.Text) && !MsSqlDatabaseHelper.CheckFirstMigration(ConnectionStringBox.Text))
                  MessageBox.Show(String.Format(Strings.ExternalDbHasTables, connection.Database), Resources2.GetResourceString(), MessageBoxButton.OK, MessageBoxImage.Error);
                else
                {
                  TestConnection(connection);
                  SaveSettings();
                }
              }
            }
            catch (Exception ex)
            {
              // Any failure, including the probe query, asks Yes/No with No as the default; only
              // Yes saves the untested string.
              if (MessageBox.Show(ex.Message + "\r\n\r\nDo you want to select this connection anyway?", Resources2.GetResourceString(), MessageBoxButton.YesNo, MessageBoxImage.Error, MessageBoxResult.No) == MessageBoxResult.Yes)
                SaveSettings();
            }
          });
          return;
        }
      }
      SaveSettings();
    }

    /// <summary>
    /// Reached only through the Test button, which the XAML enables only while the external option
    /// is checked.
    /// </summary>
    private void TestLocalDbSettings()
    {
      try
      {
        SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder(ConnectionStringBox.Text);
        // A string with no catalog gets "Initial Catalog=master;" appended: "Server=.;Integrated
        // Security=true" becomes "Server=.;Integrated Security=true;Initial Catalog=master;".
        if (String.IsNullOrEmpty(sqlConnectionStringBuilder.InitialCatalog))
        {
          string str = ConnectionStringBox.Text.TrimEnd();
          if (!str.EndsWith(";"))
            str += ";";
          str += "Initial Catalog=master;";
          ConnectionStringBox.Text = str;
        }
        SqlConnection connection = new SqlConnection(ConnectionStringBox.Text);
        using (connection)
        {
          connection.Open();
          TestConnection(connection);
          StringBuilder sb = new StringBuilder(Strings.ConnectionTestSuccessful);
          // The builder was parsed before the catalog was appended, but the IntegratedSecurity
          // flag is the same in both strings, so the extra guidance appears only for Windows
          // authentication.
          if (sqlConnectionStringBuilder.IntegratedSecurity)
          {
            sb.AppendLine();
            sb.AppendLine();
            sb.AppendLine("Please make sure that Service Login user has at least 'dbcreator' role in MS SQL Server settings (in most cases ‘NT AUTHORITY\\NETWORK SERVICE’ user). If not fix this and test connection again.");
            sb.AppendLine();
            sb.AppendLine("Note: If localdb database already exist the selected user must have access to it.");
            sb.AppendLine("In this case make sure that the user has access to all Review Assistant databases.");
          }
          MessageBox.Show(sb.ToString(), Resources2.GetResourceString(), MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }
      catch (Exception e)
      {
        MessageBox.Show(e.Message, Resources2.GetResourceString(), MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }
  }
}
