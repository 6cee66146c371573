/*
 * Static probes of a database behind a connection string or an open DbConnection: whether it holds
 * any tables, whether the string targets LocalDB, whether the oldest applied migration has a fixed
 * id, and whether a connection opens at all. Each connection-string method opens and disposes its
 * own SqlConnection and turns any failure into false. HasTables(DbConnection) instead opens and
 * closes the caller's connection and lets errors propagate.
 */
using System;
using System.Data.Common;
using System.Data.SqlLocalDb;
using System.Data.SqlClient;

namespace Devart.ReviewAssistant.Common
{
	public static class MsSqlDatabaseHelper
	{
		// The MsSqlDbType registry values (compared in lower case) and the LocalDB file name.
		public const string LocalDbKeyType = "localdb";
		public const string ExpressDbKeyType = "express";
		public const string LocalDbFileName = "ReviewAssistant.mdf";

		public static bool HasTables(string connectionString)
		{
			try
			{
				using (var connection = new SqlConnection(connectionString))
				using (var command = new SqlCommand("SELECT COUNT(*) FROM [sys].[tables];", connection))
				{
					connection.Open();

					// COUNT(*) yields a boxed int, so the cast unboxes it; a null result falls
					// through to the false at the end.
					var result = (int?)command.ExecuteScalar();
					if (result.HasValue)
					{
						return result.Value > 0;
					}
				}
			}
			catch (Exception exception)
			{
				// Any failure, such as an unreachable server or a refused login, is logged and
				// reported as no tables.
				EventLogger.WriteEntry("MsSqlDatabaseHelper.HasTables failed.", exception);
				return false;
			}

			return false;
		}

		// The same test through the context's own connection, for a provider other than SqlClient (MariaDB).
		public static bool HasTables(DbConnection connection)
		{
			using (DbCommand command = connection.CreateCommand())
			{
				// Comparing the database name with both table_schema and table_catalog lets the
				// count work whether the provider treats the database as a schema or as a catalog.
				command.CommandText = "SELECT COUNT(*) FROM information_schema.tables WHERE @db IN (table_schema, table_catalog);";
				DbParameter parameter = command.CreateParameter();
				parameter.ParameterName = "@db";
				parameter.Value = connection.Database;
				command.Parameters.Add(parameter);
				// The caller passes the connection closed; it is opened here and closed in finally
				// even when the query throws.
				connection.Open();
				try
				{
					// Convert.ToInt32 accepts whichever numeric type the provider returns for
					// COUNT(*), for example a long.
					return Convert.ToInt32(command.ExecuteScalar()) > 0;
				}
				finally
				{
					connection.Close();
				}
			}
		}

		public static bool IsLocalDb(string connectionString)
		{
			if (string.IsNullOrEmpty(connectionString))
			{
				return false;
			}

			try
			{
				var connectionStringBuilder = new SqlConnectionStringBuilder(connectionString);

				// Matches data sources such as "(localdb)\MSSQLLocalDB" ignoring case; a malformed
				// string throws in the builder and yields false.
				return connectionStringBuilder.DataSource.StartsWith(
					"(localdb)",
					StringComparison.InvariantCultureIgnoreCase);
			}
			catch
			{
				return false;
			}
		}

		public static bool CheckFirstMigration(string connectionString)
		{
			try
			{
				using (var connection = new SqlConnection(connectionString))
				using (var command = new SqlCommand(@"select [MigrationId] from [__MigrationHistory]
                    where [MigrationId] = (select MIN( MigrationId ) from __MigrationHistory);", connection))
				{
					connection.Open();

					var result = command.ExecuteScalar() as string;
					// True only when the smallest MigrationId equals the fixed initial id; a
					// missing history table throws and gives false.
					return !string.IsNullOrEmpty(result) && result == "201603071027506_Initial";
				}
			}
			catch
			{
				return false;
			}
		}

		public static bool IsDatabaseExist(string connectionString)
		{
			try
			{
				using (var connection = new SqlConnection(connectionString))
				{
					connection.Open();

					// Reaching this line means Open succeeded; a missing database or refused login
					// throws instead and is reported as false.
					return connection.State == System.Data.ConnectionState.Open;
				}
			}
			catch
			{
				return false;
			}
		}
	}
}
