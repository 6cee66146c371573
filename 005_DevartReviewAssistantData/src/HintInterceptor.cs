/*
 * Appends OPTION (RECOMPILE) to SELECT commands sent to SQL Server while the owning
 * ReviewAssistantContext has UseRecompileOption set, the flag RecompileHintScope toggles.
 */
using System;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SqlClient;
using System.Linq;

namespace Devart.ReviewAssistant.Data
{
  public class HintInterceptor : DbCommandInterceptor
  {
    public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
    {
      // Takes the first ReviewAssistantContext among the contexts in use; when none is found the
      // command text is left unchanged.
      ReviewAssistantContext context = (ReviewAssistantContext)interceptionContext.DbContexts.FirstOrDefault(db => db is ReviewAssistantContext);

      // OPTION (RECOMPILE) is T-SQL: only SQL Server's commands take it.
      if (context != null && context.UseRecompileOption && command is SqlCommand && command.CommandText.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase))
      {
        // Example: "SELECT ... FROM Comments" becomes "SELECT ... FROM Comments OPTION
        // (RECOMPILE)", so SQL Server compiles a fresh plan for this run.
        command.CommandText += " OPTION (RECOMPILE)";
      }

      base.ReaderExecuting(command, interceptionContext);
    }
  }
}
