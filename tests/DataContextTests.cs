using System;
using System.Data.Entity;
using System.Linq;
using Devart.ReviewAssistant.Data;
using MySql.Data.MySqlClient;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  // A fresh, empty database of its own (one for each test run) on the MariaDB that .ci/run starts
  // (RA_TEST_DB names the server and user), created as an administrator creates the product's external database.
  public class DataContextDatabase : IDisposable
  {
    public DataContextDatabase()
    {
      var builder = new MySqlConnectionStringBuilder(Environment.GetEnvironmentVariable("RA_TEST_DB") ?? "server=127.0.0.1;database=ra_test;user id=ra;password=ra");
      Name = builder.Database + "_context_" + System.Diagnostics.Process.GetCurrentProcess().Id;
      builder.Database = Name;
      ReviewAssistantContext.ConnectionString = builder.ConnectionString;
      builder.Database = string.Empty;
      ServerConnectionString = builder.ConnectionString;
      Execute("DROP DATABASE IF EXISTS `" + Name + "`");
      Execute("CREATE DATABASE `" + Name + "`");
    }

    public string Name { get; private set; }

    public string ServerConnectionString { get; private set; }

    public void Execute(string sql)
    {
      using (var connection = new MySqlConnection(ServerConnectionString))
      using (var command = new MySqlCommand(sql, connection))
      {
        connection.Open();
        command.ExecuteNonQuery();
      }
    }

    public void Dispose()
    {
      MySqlConnection.ClearAllPools();
      Execute("DROP DATABASE IF EXISTS `" + Name + "`");
    }
  }

  public class DataContextTests : IClassFixture<DataContextDatabase>
  {
    private readonly DataContextDatabase _database;

    public DataContextTests(DataContextDatabase database)
    {
      _database = database;
    }

    [Fact]
    public void FirstUseCreatesTheSchema()
    {
      using (var context = ReviewAssistantContext.Create())
      {
        context.Users.Count();
      }

      using (var connection = new MySqlConnection(_database.ServerConnectionString))
      using (var command = new MySqlCommand("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = @db AND table_name IN ('Users', 'Projects', 'Reviews', 'Comments', 'CommentPositions', 'MailQueueEntries', 'DatabaseParameters', '__MigrationHistory')", connection))
      {
        command.Parameters.AddWithValue("@db", _database.Name);
        connection.Open();
        Assert.Equal(8, Convert.ToInt32(command.ExecuteScalar()));
      }
    }

    [Fact]
    public void WhatOneTransactionSavesIsReadBackWithItsLinks()
    {
      Comment comment = NewComment();
      Save(comment, true);

      using (var context = ReviewAssistantContext.Create())
      {
        CommentPosition position = context.CommentPositions
          .Include(p => p.Comment.Author).Include(p => p.Comment.Project).Include(p => p.Comment.Review.Author)
          .Single(p => p.CommentId == comment.Id);
        Assert.Equal("r1", position.Revision);
        Assert.Equal("comment", position.Comment.Text);
        Assert.Equal("project", position.Comment.Project.Name);
        Assert.Equal("review", position.Comment.Review.Title);
        Assert.Equal(comment.Project.Id, position.Comment.Review.ProjectId);
        Assert.Equal(comment.Author.Id, position.Comment.Author.Id);
        Assert.Equal("author", position.Comment.Review.Author.Name);
      }
    }

    [Fact]
    public void ATransactionEndedUncommittedLeavesNothing()
    {
      Comment comment = NewComment();
      Save(comment, false);

      using (var context = ReviewAssistantContext.Create())
      {
        Assert.False(context.Users.Any(u => u.Id == comment.Author.Id));
        Assert.False(context.Projects.Any(p => p.Id == comment.Project.Id));
        Assert.False(context.Reviews.Any(r => r.Id == comment.Review.Id));
        Assert.False(context.Comments.Any(c => c.Id == comment.Id));
        Assert.False(context.CommentPositions.Any(p => p.CommentId == comment.Id));
      }
    }

    [Fact]
    public void UpdateDatabaseParameterStoresTheNewValue()
    {
      string key = "test." + Guid.NewGuid();
      foreach (string step in new[] { "1", "2" })
      {
        using (var context = ReviewAssistantContext.Create())
        {
          context.UpdateDatabaseParameter(key, value => value + step);
          context.SaveChanges();
        }
      }

      using (var context = ReviewAssistantContext.Create())
      {
        Assert.Equal("12", context.GetDatabaseParameter(key));
      }
    }

    private static Comment NewComment()
    {
      var author = new User { Id = Guid.NewGuid(), Name = "author", RowInfo = RowInfo.Now };
      var project = new Project { Id = Guid.NewGuid(), Name = "project", RowInfo = RowInfo.Now };
      var review = new Review { Id = Guid.NewGuid(), Title = "review", Author = author, Project = project, RowInfo = RowInfo.Now };
      var comment = new Comment { Id = Guid.NewGuid(), Text = "comment", Author = author, Project = project, Review = review, RowInfo = RowInfo.Now };
      comment.Positions = new[] { new CommentPosition { Comment = comment, Revision = "r1", CodeSnapEx = "snap", RowInfo = RowInfo.Now } }.ToList();
      return comment;
    }

    private static void Save(Comment comment, bool commit)
    {
      using (var context = ReviewAssistantContext.Create())
      {
        bool committed = false;
        context.BeginTransaction();
        try
        {
          context.Comments.Add(comment);
          context.SaveChanges();
          committed = commit;
        }
        finally
        {
          context.EndTransaction(committed);
        }
      }
    }
  }
}
