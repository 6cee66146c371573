using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Reports;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// The server's GetReport for each report type, through the real host and a WCF channel, over a small project
  /// saved through the service: the owners Alice and Bob, the member Carol, two repositories, three reviews (one
  /// closed), comments, a reply. Every grid report is also loaded as the client loads it (ReportDataLoader), which
  /// fails where a row's values do not fit the columns the report declares.
  /// </summary>
  public class ReportTests : IClassFixture<ServerFixture>
  {
    private static readonly object scenarioLock = new object();
    private static Scenario scenario;

    private readonly ServerFixture server;

    public ReportTests(ServerFixture server)
    {
      this.server = server;
      lock (scenarioLock)
      {
        if (scenario == null || scenario.DatabaseName != server.DatabaseName)
          scenario = new Scenario(server);
      }
    }

    private sealed class Scenario
    {
      public readonly string DatabaseName;
      public readonly DateTime Started = DateTime.UtcNow;
      public readonly Guid ProjectId = Guid.NewGuid();
      public readonly Guid MainRepositoryId = Guid.NewGuid();
      public readonly Guid DocsRepositoryId = Guid.NewGuid();
      public readonly User Alice = NewUser("alice", "Alice Owner");
      public readonly User Bob = NewUser("bob", "Bob Owner");
      public readonly User Carol = NewUser("carol", "Carol Member");
      // Alice's review, accepted by its reviewer Bob; Bob's review, where Alice asks for rework and Carol has not
      // decided yet; Alice's closed review, reviewed by Carol.
      public ReviewInfo Parser, Docs, Closed;
      public Comment Defect, Question, Typo;

      public Scenario(ServerFixture server)
      {
        DatabaseName = server.DatabaseName;
        var project = new ProjectInfo
        {
          Project = new Project { Id = ProjectId, Name = "P" },
          Users = new[] { NewMember(Alice, ProjectRole.Owner), NewMember(Bob, ProjectRole.Owner), NewMember(Carol, ProjectRole.Member) },
          Repositories = new[]
          {
            NewRepository(MainRepositoryId, "main repository", new RepositoryInfo { Type = RepositoryType.Git, Host = "https://git.example.com/main" }),
            NewRepository(DocsRepositoryId, "docs repository", new RepositoryInfo { Type = RepositoryType.SVN, Host = "https://svn.example.com/docs" })
          }
        };
        AssertOk(Call(server, s => s.SendHierarchy(server.AdminLoginInfo, new HierarchyData { Users = new[] { Alice, Bob, Carol }, Projects = new[] { project } })));

        Parser = SendReview(server, NewReview("Parser review", Alice, Bob, MainRepositoryId, "a1b2c3"));
        Docs = SendReview(server, NewReview("Docs review", Bob, Alice, DocsRepositoryId, "101", Carol));
        Closed = SendReview(server, NewReview("Closed review", Alice, Carol, MainRepositoryId, "c0ffee"));
        ChangeReview(server, Alice, Closed, r => r.Review.Status = ReviewStatus.Closed);
        ChangeReview(server, Bob, Parser, r => r.Reviewers.Single().Status = ReviewerStatus.Accepted);
        ChangeReview(server, Alice, Docs, r => r.Reviewers.Single(x => x.UserId == Alice.Id).Status = ReviewerStatus.ReworkNeeded);

        Defect = NewComment(Parser, Bob, "Null check missing", CommentType.Defect, CommentStatus.Open, @"src\Parser.cs", MainRepositoryId);
        Question = NewComment(Parser, Bob, "Why a loop?", CommentType.Question, CommentStatus.Fixed, @"src\Parser.cs", MainRepositoryId);
        Typo = NewComment(Docs, Alice, "Typo", CommentType.Recommendation, CommentStatus.Open, "guide/intro.txt", DocsRepositoryId);
        SendComments(server, Bob, new CommentsData { Comments = new[] { Defect, Question } });
        SendComments(server, Alice, new CommentsData { Comments = new[] { Typo } });
        var lines10To12 = new CodeSnap(9, 0, 0, new KeyValuePair<int, int>[0], 11, 0, 0, new KeyValuePair<int, int>[0]).ToString();
        SendComments(server, Bob, new CommentsData { Positions = new[] { new CommentPosition { CommentId = Defect.Id, Revision = "a1b2c3", CodeSnapEx = lines10To12 } } });
        SendComments(server, Alice, new CommentsData { Replies = new[] { new Reply { Id = Guid.NewGuid(), CommentId = Defect.Id, AuthorId = Alice.Id, Text = "Added" } } });
      }

      public LoginInfo Login(User user)
      {
        return ServerFixture.Login(user.Name, user.Name + "-password");
      }

      private ProjectUser NewMember(User user, ProjectRole role)
      {
        return new ProjectUser { Id = Guid.NewGuid(), ProjectId = ProjectId, UserId = user.Id, Role = role };
      }

      private Repository NewRepository(Guid id, string description, RepositoryInfo info)
      {
        return new Repository { Id = id, ProjectId = ProjectId, Description = description, DefaultWorkingDirectory = "/work/" + description, Info = info };
      }

      private ReviewInfo NewReview(string title, User author, User reviewer, Guid repositoryId, string revision, User secondReviewer = null)
      {
        var review = new Review { Id = Guid.NewGuid(), Title = title, ProjectId = ProjectId, AuthorId = author.Id, ModeratorId = author.Id };
        var repository = new ReviewRepository { Id = Guid.NewGuid(), ReviewId = review.Id, RepositoryId = repositoryId };
        var edition = new ReviewEdition { Id = Guid.NewGuid(), ReviewRepositoryId = repository.Id, EditionNo = 1, RevisionsEx = revision };
        return new ReviewInfo
        {
          Review = review,
          Repositories = new[] { repository },
          Editions = new[] { edition },
          FileItems = new[] { new FileItem { Id = Guid.NewGuid(), ReviewEditionId = edition.Id, RelativePath = "src/Parser.cs", Operation = FileItemOperation.Modified } },
          Reviewers = new[] { reviewer, secondReviewer }.Where(u => u != null).Select(u => new Reviewer { Id = Guid.NewGuid(), ReviewId = review.Id, UserId = u.Id }).ToArray(),
          Assignees = new[] { new ReviewAssignee { Id = Guid.NewGuid(), ReviewId = review.Id, UserId = author.Id } },
          Watchers = new Watcher[0]
        };
      }

      private Comment NewComment(ReviewInfo review, User author, string text, CommentType type, CommentStatus status, string path, Guid repositoryId)
      {
        return new Comment
        {
          Id = Guid.NewGuid(), ProjectId = ProjectId, ReviewId = review.Review.Id, AuthorId = author.Id, Text = text, Type = type, Status = status,
          NumericId = -1, RepositoryId = repositoryId, RelativePath = path, Revision = review.Editions.Single().RevisionsEx
        };
      }

      private ReviewInfo SendReview(ServerFixture server, ReviewInfo review)
      {
        User author = review.Review.AuthorId == Alice.Id ? Alice : Bob;
        AssertOk(Call(server, s => s.SendReview(Login(author), ref review)));
        return review;
      }

      private void ChangeReview(ServerFixture server, User user, ReviewInfo review, Action<ReviewInfo> change)
      {
        ReviewAssistantData data = null;
        var filter = new DataFilter { FilterType = DataFilterType.AllReviews, ProjectFilter = new ProjectFilter(true) };
        AssertOk(Call(server, s => s.GetData(Login(user), filter, out data)));
        ReviewInfo read = data.ReviewsData.Reviews.Single(r => r.Review.Id == review.Review.Id);
        change(read);
        AssertOk(Call(server, s => s.SendReview(Login(user), ref read)));
      }

      private void SendComments(ServerFixture server, User user, CommentsData comments)
      {
        Dictionary<Guid, int> ids = null;
        AssertOk(Call(server, s => s.SendComments(Login(user), comments, out ids)));
      }
    }

    private static User NewUser(string name, string fullName)
    {
      return new User { Id = Guid.NewGuid(), Name = name, FullName = fullName, Password = PasswordEncodeHelper.EncodePassword(name + "-password"), Email = name + "@example.com" };
    }

    private static T Call<T>(ServerFixture server, Func<IReviewAssistantService, T> call)
    {
      IReviewAssistantService channel = server.CreateChannel();
      try
      {
        return call(channel);
      }
      finally
      {
        ServerFixture.CloseChannel(channel);
      }
    }

    private static void AssertOk(OperationResult result)
    {
      Assert.True(result.IsOk, result.ToString());
    }

    private static T Parameters<T>(ReportType type, Guid projectId) where T : ReportParameters, new()
    {
      return new T { ReportType = type, ProjectId = projectId, StartDate = DateTime.UtcNow.AddDays(-1), EndDate = DateTime.UtcNow.AddDays(1) };
    }

    private OperationResult GetReport(User user, ReportParameters parameters, out ReportData report)
    {
      ReportData data = null;
      OperationResult result = Call(server, s => s.GetReport(scenario.Login(user), parameters, out data));
      report = data;
      return result;
    }

    /// <summary>
    /// Alice's grid report of the project, checked to load as the client loads it; the rows by their first column.
    /// </summary>
    private Dictionary<string, object[]> GetGrid(ReportType type, string[] columns, ReportParameters parameters = null, int keyColumn = 0)
    {
      ReportData report;
      AssertOk(GetReport(scenario.Alice, parameters ?? Parameters<ReportParameters>(type, scenario.ProjectId), out report));
      Assert.Equal(columns, report.Columns.Select(c => c.Name).ToArray());
      var table = new DataTable();
      ReportDataLoader.LoadReportData(table, report);
      return table.Rows.Cast<DataRow>().ToDictionary(r => r[keyColumn].ToString(), r => r.ItemArray);
    }

    private static object[] Values(params object[] values)
    {
      return values;
    }

    [Fact]
    public void ReviewersStatisticsCountsTheReviewsOfEachReviewerAndHisVerdicts()
    {
      var rows = GetGrid(ReportType.ReviewersStatistics, new[] { "Reviewer", "Reviews", "Accepted", "Rework needed", "% accepted", "% rework needed" });
      Assert.Equal(Values(1, 0, 1, 0.0, 100.0), rows["Alice Owner"].Skip(1).ToArray());
      Assert.Equal(Values(1, 1, 0, 100.0, 0.0), rows["Bob Owner"].Skip(1).ToArray());
      Assert.Equal(Values(2, 0, 0, 0.0, 0.0), rows["Carol Member"].Skip(1).ToArray());
    }

    [Fact]
    public void AuthorsStatisticsCountsTheCommentsOthersWroteOnEachAuthorsReviews()
    {
      var rows = GetGrid(ReportType.AuthorsStatistics, new[] { "Author", "Reviews", "Comments", "Must fix", "Should fix", "Questions", "Open", "Fixed", "Closed" });
      Assert.Equal(Values(2, 2, 1, 0, 1, 1, 1, 0), rows["Alice Owner"].Skip(1).ToArray());
      Assert.Equal(Values(1, 1, 0, 1, 0, 1, 0, 0), rows["Bob Owner"].Skip(1).ToArray());
      Assert.Equal(Values(0, 0, 0, 0, 0, 0, 0, 0), rows["Carol Member"].Skip(1).ToArray());
    }

    [Fact]
    public void UserStatusCountsOpenReviewsAndAssignmentsAndTheLastActivity()
    {
      var rows = GetGrid(ReportType.UserStatus, new[] { "User", "New", "MRs", "Last activity" });
      Assert.Equal(Values(1, 1), rows["Alice Owner"].Skip(1).Take(2).ToArray());
      Assert.Equal(Values(1, 1), rows["Bob Owner"].Skip(1).Take(2).ToArray());
      Assert.Equal(Values(0, 0), rows["Carol Member"].Skip(1).Take(2).ToArray());
      // Alice's reply is the last thing saved.
      Assert.InRange((DateTime)rows["Alice Owner"][3], scenario.Started.AddSeconds(-2), DateTime.UtcNow.AddSeconds(2));
      Assert.True((DateTime)rows["Alice Owner"][3] >= (DateTime)rows["Bob Owner"][3]);
    }

    [Fact]
    public void ReviewStatusListsTheOpenReviewsWithTheirPeopleInTheirColumns()
    {
      var rows = GetGrid(ReportType.ReviewStatus, new[] { "Review", "Assignees", "Reviewers", "Role", "Waiting for", "Last update" });
      Assert.Equal(new[] { "Docs review", "Parser review" }, rows.Keys.OrderBy(k => k).ToArray());
      var parser = rows["Parser review"];
      Assert.Equal(scenario.Parser.Review.NumericId, ((ReportReviewValue)parser[0]).Value.Single().ReviewId);
      Assert.Equal(Values("Alice Owner", "Bob Owner", "Alice Owner", ""), parser.Skip(1).Take(4).Select(v => v.ToString()).ToArray());
      // Carol has not decided on Bob's review yet: it waits for her.
      Assert.Equal(Values("Bob Owner", "Alice Owner," + Environment.NewLine + "Carol Member", "Bob Owner", "Carol Member"),
        rows["Docs review"].Skip(1).Take(4).Select(v => v.ToString()).ToArray());
      Assert.InRange((DateTime)parser[5], scenario.Started.AddSeconds(-2), DateTime.UtcNow.AddSeconds(2));
    }

    [Fact]
    public void CodeCoverageGivesTheStatusAndReviewsOfEachRevisionOfTheProjectsRepositories()
    {
      var parameters = Parameters<CodeCoverageReportParameters>(ReportType.CodeCoverage, scenario.ProjectId);
      DateTime committed = DateTime.UtcNow.AddHours(-2);
      Func<string, RevisionData> revision = id => new RevisionData { Id = id, DisplayId = id, Author = "dev", Description = "commit " + id, Date = committed };
      parameters.RepositoriesAndRevisions = new Dictionary<Guid, List<RevisionData>>
      {
        { scenario.MainRepositoryId, new List<RevisionData> { revision("a1b2c3"), revision("c0ffee"), revision("deadbeef") } },
        { scenario.DocsRepositoryId, new List<RevisionData> { revision("101") } },
        // Not a repository of the project: left out.
        { Guid.NewGuid(), new List<RevisionData> { revision("elsewhere") } }
      };
      var rows = GetGrid(ReportType.CodeCoverage, new[] { "Repository", "Revision", "Status", "Author", "Date", "Description", "Related reviews" }, parameters, 1);

      // The reviews' statuses: the open ones are pending, the closed one's revision counts as accepted (the client's
      // table holds the status as its number).
      Assert.Equal(new[] { "101", "a1b2c3", "c0ffee", "deadbeef" }, rows.Keys.OrderBy(k => k).ToArray());
      Assert.Equal(Values("main repository", "a1b2c3", (int)RevisionStatus.Open, "dev", committed, "commit a1b2c3", "Parser review"),
        rows["a1b2c3"].Select(v => v is ReportValue ? v.ToString() : v).ToArray());
      Assert.Equal(Values("main repository", (int)RevisionStatus.Accepted, "Closed review"), Values(rows["c0ffee"][0].ToString(), rows["c0ffee"][2], rows["c0ffee"][6].ToString()));
      Assert.Equal(Values("main repository", (int)RevisionStatus.NeedsReview, "<empty>"), Values(rows["deadbeef"][0].ToString(), rows["deadbeef"][2], rows["deadbeef"][6].ToString()));
      Assert.Equal(Values("docs repository", (int)RevisionStatus.Open, "Docs review"), Values(rows["101"][0].ToString(), rows["101"][2], rows["101"][6].ToString()));
    }

    [Fact]
    public void CodeReviewDetailsSendsTheReviewsRevisionsAndCommentsAsTheClientsDataSet()
    {
      ReportData report;
      AssertOk(GetReport(scenario.Alice, Parameters<ReportParameters>(ReportType.CodeReviewDetails, scenario.ProjectId), out report));
      var dataSet = new CodeReviewDetailsReportDataSet();
      dataSet.ReadXml(new StringReader(report.SerializedDataSet));

      Assert.Equal(3, dataSet.Reviews.Rows.Count);
      var parser = dataSet.Reviews.Rows.Cast<CodeReviewDetailsReportDataSet.ReviewsRow>().Single(r => r.ReviewId == scenario.Parser.Review.Id);
      Assert.Equal(Values(scenario.Parser.Review.NumericId, "Parser review", "Alice Owner", "Bob Owner (Accepted)", "P"),
        Values(parser.NumericId, parser.Title, parser.Author, parser.Reviewers, parser.ProjectName));
      Assert.True(parser.IsClosedDateNull());
      var closed = dataSet.Reviews.Rows.Cast<CodeReviewDetailsReportDataSet.ReviewsRow>().Single(r => r.ReviewId == scenario.Closed.Review.Id);
      Assert.Equal("Closed", closed.Status);
      Assert.False(closed.IsClosedDateNull());

      Assert.Equal("a1b2c3", parser.GetChildRows("Revisions").Cast<CodeReviewDetailsReportDataSet.RevisionsRow>().Single().Revision);
      Assert.Equal("a1b2c3", parser.GetChildRows("Repositories").Cast<CodeReviewDetailsReportDataSet.RepositoriesRow>().Single().Revisions);
      var comments = parser.GetChildRows("Comments").Cast<CodeReviewDetailsReportDataSet.CommentsRow>().ToDictionary(c => c.Text);
      Assert.Equal(new[] { "Null check missing", "Why a loop?" }, comments.Keys.OrderBy(k => k).ToArray());
      var defect = comments["Null check missing"];
      Assert.Equal(Values("Bob Owner", (int)CommentType.Defect, (int)CommentStatus.Open, "src", "Parser.cs", "10-12"),
        Values(defect.Author, defect.CommentType, defect.CommentStatus, defect.Folder, defect.FileName, defect.Lines));
      var typo = dataSet.Comments.Rows.Cast<CodeReviewDetailsReportDataSet.CommentsRow>().Single(c => c.Text == "Typo");
      Assert.Equal(Values("https://svn.example.com/docs/guide", "intro.txt"), Values(typo.Folder, typo.FileName));
    }

    [Fact]
    public void AProjectTheCallerMayNotReportOnIsRefused()
    {
      ReportData report;
      // Carol is a member of the project, not its owner; nobody owns a project that does not exist.
      OperationResult carol = GetReport(scenario.Carol, Parameters<ReportParameters>(ReportType.ReviewersStatistics, scenario.ProjectId), out report);
      Assert.Equal(OperationResultStatus.AccessDenied, carol.Status);
      Assert.Null(report);
      OperationResult unknown = GetReport(scenario.Alice, Parameters<ReportParameters>(ReportType.CodeReviewDetails, Guid.NewGuid()), out report);
      Assert.Equal(OperationResultStatus.AccessDenied, unknown.Status);
    }
  }
}
