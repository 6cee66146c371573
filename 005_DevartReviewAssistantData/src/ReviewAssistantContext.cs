using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Devart.ReviewAssistant.Data
{
  [DbConfigurationType(typeof(MySql.Data.Entity.MySqlEFConfiguration))]
  public class ReviewAssistantContext : DbContext
  {
    private DbContextTransaction _transaction;

    static ReviewAssistantContext()
    {
      // MySql.Data 6.9.5 predates MariaDB's name utf8mb3 for utf8, the character set of national (nvarchar) columns
      // such as the string keys and __MigrationHistory: it reads them as utf8.
      IDictionary charSets = (IDictionary)typeof(MySql.Data.MySqlClient.MySqlConnection).Assembly
        .GetType("MySql.Data.MySqlClient.CharSetMap").GetField("mapping", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
      charSets["utf8mb3"] = charSets["utf8"];
      Database.SetInitializer(new CreateAndMigrateDatabaseInitializer());
    }

    public ReviewAssistantContext()
      : base(ConnectionString)
    {
      SqlLog = new StringBuilder();
      Database.Log = s => SqlLog.Append(s);
      Database.CommandTimeout = CommandTimeout;
    }

    public static string ConnectionString { get; set; }

    public static int CommandTimeout { get; set; }

    public StringBuilder SqlLog { get; private set; }

    public bool UseRecompileOption { get; set; }

    public virtual DbSet<Comment> Comments { get; set; }
    public virtual DbSet<CommentPosition> CommentPositions { get; set; }
    public virtual DbSet<DatabaseParameter> DatabaseParameters { get; set; }
    public virtual DbSet<FileItem> FileItems { get; set; }
    public virtual DbSet<MailQueueEntry> MailQueueEntries { get; set; }
    public virtual DbSet<Project> Projects { get; set; }
    public virtual DbSet<ProjectUser> ProjectUsers { get; set; }
    public virtual DbSet<Reply> Replies { get; set; }
    public virtual DbSet<Repository> Repositories { get; set; }
    public virtual DbSet<Review> Reviews { get; set; }
    public virtual DbSet<ReviewEdition> ReviewEditions { get; set; }
    public virtual DbSet<Reviewer> Reviewers { get; set; }
    public virtual DbSet<ReviewAssignee> ReviewAssignees { get; set; }
    public virtual DbSet<ReviewRepository> ReviewRepositories { get; set; }
    public virtual DbSet<User> Users { get; set; }

    public static ReviewAssistantContext Create()
    {
      return new ReviewAssistantContext();
    }

    public void BeginTransaction()
    {
      _transaction = Database.BeginTransaction();
    }

    public void EndTransaction(bool committed)
    {
      if (committed)
      {
        _transaction.Commit();
      }
      else
      {
        _transaction.Rollback();
      }

      _transaction.Dispose();
      _transaction = null;
    }

    public string GetDatabaseParameter(string key)
    {
      DatabaseParameter parameter = DatabaseParameters.Find(key);
      return parameter != null ? parameter.Value : null;
    }

    public void UpdateDatabaseParameter(string key, Func<string, string> update)
    {
      DatabaseParameter parameter = DatabaseParameters.Find(key);
      if (parameter == null)
      {
        parameter = DatabaseParameters.Add(new DatabaseParameter { Key = key });
      }

      parameter.Value = update(parameter.Value);
    }

    public string GetTableName<T>() where T : class
    {
      return GetStoreEntitySet(typeof(T).Name).Table;
    }

    // Deletes rows of the table by its key columns (in key order), one parameter for each.
    public DbCommand GetDeleteCommand(string table, params Tuple<string, SqlDbType>[] keys)
    {
      EntitySet entitySet = GetStoreEntitySet(table);
      DbCommand command = Database.Connection.CreateCommand();
      command.CommandText = string.Format("DELETE FROM {0} WHERE {1}", table,
        string.Join(" AND ", keys.Select((key, i) => entitySet.ElementType.KeyMembers[i].Name + " = " + key.Item1)));
      foreach (Tuple<string, SqlDbType> key in keys)
      {
        DbParameter parameter = command.CreateParameter();
        parameter.ParameterName = key.Item1;
        parameter.DbType = new SqlParameter { SqlDbType = key.Item2 }.DbType;
        command.Parameters.Add(parameter);
      }

      return command;
    }

    public int ExecuteNonQuery(DbCommand command, params ParamValue[] values)
    {
      foreach (ParamValue value in values)
      {
        command.Parameters[value.Name].Value = value.Value;
      }

      return command.ExecuteNonQuery();
    }

    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
      // The migrations declare no cascade delete (and SQL Server refuses the two cascading keys from MailQueueEntries to Users).
      modelBuilder.Conventions.Remove<OneToManyCascadeDeleteConvention>();
    }

    private EntitySet GetStoreEntitySet(string name)
    {
      return ((IObjectContextAdapter)this).ObjectContext.MetadataWorkspace.GetItems<EntityContainer>(DataSpace.SSpace)
        .Single().BaseEntitySets.OfType<EntitySet>().Single(s => s.Name == name || s.Table == name);
    }
  }
}
