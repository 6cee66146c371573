/*
 * Prepares the database when the EF context first initializes. An existing database is brought to
 * the latest code-first migration. A missing one is created only when the connection targets
 * LocalDB; otherwise initialization stops without touching the server. After creation or
 * migration, the first id that GetDatabaseMigrations returns is written to the 64-bit HKLM
 * registry, and the result is logged. MigrateDatabase refuses a database that has tables but no
 * migration history, and backs up a LocalDB file before it applies explicit migrations.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data.Migrations;

namespace Devart.ReviewAssistant.Data
{
  public class CreateAndMigrateDatabaseInitializer : CreateDatabaseIfNotExists<ReviewAssistantContext>
  {
    /// <summary>
    /// The base initializer creates the database only when it is missing, so an existing database
    /// is migrated first and then handed to it.
    /// </summary>
    public override void InitializeDatabase(ReviewAssistantContext context)
    {
      bool dbExists = context.Database.Exists();

      if (dbExists)
      {
        MigrateDatabase(context);
      }
      else if (!MsSqlDatabaseHelper.IsLocalDb(ReviewAssistantContext.ConnectionString))
      {
        // A missing database on a server other than LocalDB is not created here, and the method
        // returns before any registry write or log entry.
        return;
      }

      base.InitializeDatabase(context);

      if (!dbExists)
      {
        // Runs only when the base class has just created the database.
        context.SaveChanges();
      }

      // A fresh DbMigrator reads the history after creation or migration; with an empty or null
      // history nothing is written to the registry.
      IEnumerable<string> migrations = new DbMigrator(new Configuration()).GetDatabaseMigrations();
      if (migrations != null && migrations.Count() > 0)
      {
        try
        {
          RegistryHelper.SetHKLM64StringValue(ProductPaths.RegistryKey, "DatabaseMigrationId", migrations.First());
        }
        catch (DllNotFoundException)
        {
          // advapi32 is not there under Mono: the migration id is not recorded in the registry.
        }
      }

      EventLogger.WriteEntry("Database initialized");
    }

    /// <summary>
    /// Example traces: with pending migrations, an empty history and existing tables, it throws.
    /// With pending migrations and no local migration in the history, it runs one automatic update.
    /// Otherwise it backs up a LocalDB file and runs the explicit migrations.
    /// </summary>
    private void MigrateDatabase(ReviewAssistantContext context)
    {
      DbMigrator migrator = new DbMigrator(new Configuration());
      IEnumerable<string> migrations = migrator.GetPendingMigrations();

      // With nothing pending, no check, backup or log entry is made.
      if (!migrations.Any())
      {
        return;
      }

      // A database that has tables but no migration history is refused, and the message names its
      // catalog, rather than having migrations run over its schema.
      if (context.Database.Exists()
          && migrator.GetDatabaseMigrations().Count() == 0
          && MsSqlDatabaseHelper.HasTables(context.Database.Connection))
      {
        string dbName = new SqlConnectionStringBuilder(ReviewAssistantContext.ConnectionString).InitialCatalog;
        throw new InvalidOperationException(string.Format("'{0}' database does not have Review Assistant schema migrations", dbName));
      }

      // None of the migrations below in the history (a new database, or one made from the model): the schema comes from the model,
      // by an automatic migration recorded in the history (the migrations' Target models are not there, and two of them are T-SQL).
      if (!migrator.GetDatabaseMigrations().Intersect(migrator.GetLocalMigrations()).Any())
      {
        new DbMigrator(new Configuration { AutomaticMigrationsEnabled = true, MigrationsNamespace = typeof(ReviewAssistantContext).Namespace }).Update();
        return;
      }

      SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ReviewAssistantContext.ConnectionString);
      // Only a LocalDB instance whose attached file exists on disk is backed up, beside it:
      // Data\ReviewAssistant.mdf gives Data\ReviewAssistant.bak.
      if (builder.DataSource.StartsWith("(localdb)", StringComparison.InvariantCultureIgnoreCase) && File.Exists(builder.AttachDBFilename))
      {
        string backUpPath = Path.ChangeExtension(builder.AttachDBFilename, ".bak");
        BackUpDatabase(backUpPath);
        EventLogger.WriteEntry(string.Format("Backup database to the {0}", backUpPath));
      }

      EventLogger.WriteEntry("Start database updating to the last migration.");
      // When a backup was made it comes before Update, so the .bak holds the state before
      // migration.
      migrator.Update();

      // migrations is the pending list read before Update, so the log names the migrations just
      // applied.
      EventLogger.WriteEntry(string.Format("Installed new database migrations: {0}", string.Join(", ", migrations)));
    }

    private void BackUpDatabase(string backUpPath)
    {
      // DB_NAME() picks the database the connection opens, the path goes in as a parameter, and
      // WITH INIT overwrites any earlier backup in that file.
      string commandString = "DECLARE @db SYSNAME = DB_NAME() BACKUP DATABASE @db TO DISK = @backUpPath WITH INIT";
      using (SqlConnection connection = new SqlConnection(ReviewAssistantContext.ConnectionString))
      using (SqlCommand command = new SqlCommand(commandString, connection))
      {
        command.Parameters.AddWithValue("@backUpPath", backUpPath);
        connection.Open();
        command.ExecuteNonQuery();
      }
    }
  }
}
