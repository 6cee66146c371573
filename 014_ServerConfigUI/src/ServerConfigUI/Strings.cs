/*
 * Plain-text messages of the server configuration window, written from their names and use (there is
 * no .resx behind them in the repository).
 */
namespace ServerConfigUI
{
  internal static class Strings
  {
    internal const string FailedToReadSettingsOfService = "Failed to read the settings of the Review Assistant service.";
    // Shown in the connection string box when no external database has been chosen yet.
    internal const string DefaultConnectionString = @"Data Source=.\SQLEXPRESS;Initial Catalog=ReviewAssistant;Integrated Security=True;";
    internal const string SqlServerLocalDbNotInstalled = "SQL Server LocalDB is not installed.";
    // The probe "select 1 from {0}": a view that has rows in every database, master included.
    internal const string ConnectionTestTableName = "[sys].[databases]";
    internal const string ConnectionTestFailed = "Connection test failed.";
    // {0} is the database name.
    internal const string ExternalDbHasTables = "The database '{0}' already has tables that are not Review Assistant's. Select an empty database or a Review Assistant database.";
    internal const string ConnectionTestSuccessful = "Connection test succeeded.";
  }
}
