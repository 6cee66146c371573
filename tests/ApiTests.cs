using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// The API program (012) run as the README starts it: its exe under Mono, output and exit code read back.
  /// </summary>
  public class ApiTests
  {
    // ErrorKind values, which are the exit codes.
    internal const int Success = 0;
    internal const int InternalError = 1;
    internal const int EndpointNotFound = 3;
    internal const int BadArgument = 4;

    [Fact]
    public void UnknownOptionPrintsTheErrorAndExitsWithBadArgument()
    {
      var run = ApiRun.Start("users", "-bogus", "-s", "http://127.0.0.1:1/ra/server/85/");

      Assert.Equal(BadArgument, run.ExitCode);
      Assert.Contains("Unknown option: bogus", run.Error);
      Assert.Equal("users", run.OutputLines.Last());
      Assert.Equal("projects", ApiRun.Start("projects", "-bogus").OutputLines.Last());
    }

    [Fact]
    public void UnknownCommandOrValueExitsWithBadArgumentAndNoArgumentsPrintsHelp()
    {
      var command = ApiRun.Start("frob");
      Assert.Equal(BadArgument, command.ExitCode);
      Assert.Contains("Unknown command.", command.Error);
      Assert.Contains("Usage:", command.Output);

      var value = ApiRun.Start("reviews", "-limit", "many");
      Assert.Equal(BadArgument, value.ExitCode);
      Assert.Contains("'many'", value.Error);

      var repeated = ApiRun.Start("users", "-l", "a", "-login", "b");
      Assert.Equal(BadArgument, repeated.ExitCode);
      Assert.Contains("'login'", repeated.Error);

      var none = ApiRun.Start();
      Assert.Equal(4, none.ExitCode);
      Assert.Contains("  projects", none.Output);
      Assert.Contains("-password, -pw <value>", none.Output);

      var help = ApiRun.Start("-?");
      Assert.Equal(Success, help.ExitCode);
      Assert.Contains("-CreatedSince, -cs <date>", help.Output);
    }
  }

  /// <summary>
  /// The three commands against the real server (ServerFixture). Each test saves its own users, project and reviews
  /// through the service first (names made unique by a tag) and deletes the users and the project afterwards, so the
  /// other classes of the collection find the licence's one project free.
  /// </summary>
  public class ApiTestsWithServer : IDisposable, IClassFixture<ServerFixture>
  {
    private readonly ServerFixture server;
    private readonly ApiSeed seed;

    public ApiTestsWithServer(ServerFixture server)
    {
      this.server = server;
      seed = ApiSeed.Save(server);
    }

    public void Dispose()
    {
      seed.Remove(server);
    }

    [Fact]
    public void UsersListsTheServersUsers()
    {
      var run = Api("users");

      Assert.True(run.ExitCode == ApiTests.Success, run.ToString());
      string[] lines = run.OutputLines;
      Assert.Equal("Users", lines[0]);
      int jane = Array.IndexOf(lines, "    Name  " + seed.Jane.FullName);
      int john = Array.IndexOf(lines, "    Name  " + seed.John.FullName);
      Assert.True(jane > 0 && john > jane, run.Output);
      Assert.Equal("  User", lines[jane - 2]);
      Assert.Equal("    Id  " + seed.Jane.Id, lines[jane - 1]);
      Assert.Equal("    Email  jane@example.org", lines[jane + 1]);
      Assert.Equal("    IsAdmin  False", lines[jane + 2]);
      Assert.Contains("    IsAdmin  True", lines);
      Assert.DoesNotContain("    Name  " + seed.Gone.FullName, lines);
    }

    [Fact]
    public void ProjectsListsProjectsFilteredByProjectAndVerbose()
    {
      var all = Api("projects");
      Assert.True(all.ExitCode == ApiTests.Success, all.ToString());
      Assert.Equal("Projects", all.OutputLines[0]);
      Assert.Contains("    Name  " + seed.Project.Name, all.OutputLines);
      Assert.DoesNotContain("    Repositories", all.OutputLines);

      var one = Api("projects", "-pr", seed.Project.Name.ToLowerInvariant(), "-v");
      Assert.True(one.ExitCode == ApiTests.Success, one.ToString());
      Assert.Equal(new[]
      {
        "Projects",
        "  Project",
        "    Id  " + seed.Project.Id,
        "    Name  " + seed.Project.Name,
        "    Repositories",
        "      Repository",
        "        Id  " + seed.Repository.Id,
        "        Description  api repository",
        "        Type  Git",
        "        Host  git.example.org",
        "        RemoteDirectory  /srv/api.git",
        "        WorkingDirectory  /work/api",
        "    Users",
        "      User",
        "        Id  " + seed.Jane.Id,
        "        FullName  " + seed.Jane.FullName,
        "        Role  Owner",
        "      User",
        "        Id  " + seed.John.Id,
        "        FullName  " + seed.John.FullName,
        "        Role  Member",
      }, one.OutputLines);

      var byId = Api("projects", "--project=" + seed.Project.Id);
      Assert.Equal(new[] { "Projects", "  Project", "    Id  " + seed.Project.Id, "    Name  " + seed.Project.Name }, byId.OutputLines);

      var none = Api("projects", "-pr", "no such project", "-v");
      Assert.Equal(new[] { "Projects" }, none.OutputLines);
    }

    [Fact]
    public void ReviewsListsReviewsThroughTheFilters()
    {
      string project = seed.Project.Name;
      var all = Api("reviews", "-pr", project);
      Assert.True(all.ExitCode == ApiTests.Success, all.ToString());
      Assert.Equal("Reviews", all.OutputLines[0]);
      Assert.Equal(2, all.OutputLines.Count(l => l == "  Review"));
      Assert.Contains("    Title  Api first review", all.OutputLines);
      Assert.Contains("    Title  Api second review", all.OutputLines);
      Assert.Contains("    ProjectName  " + project, all.OutputLines);
      Assert.Contains("    ProjectId  " + seed.Project.Id, all.OutputLines);
      Assert.Contains("    Status  Pending", all.OutputLines);
      Assert.DoesNotContain("    Participants", all.OutputLines);

      Assert.Equal(new[] { "Api second review" }, Titles(Api("reviews", "-pr", project, "-t", "SECOND")));
      Assert.Equal(new[] { "Api first review" }, Titles(Api("reviews", "-pr", project, "-u", seed.John.Name, "-role", "Reviewer")));
      Assert.Empty(Titles(Api("reviews", "-pr", project, "-u", seed.John.Name, "-role", "Author")));
      Assert.Equal(2, Titles(Api("reviews", "-pr", project, "-st", "Pending", "-cs", "1D", "-ms", "2h")).Length);
      Assert.Empty(Titles(Api("reviews", "-pr", project, "-st", "Closed")));
      Assert.Empty(Titles(Api("reviews", "-pr", project, "-ct", "2000-01-01")));
      Assert.Empty(Titles(Api("reviews", "-pr", project, "-mt=1D")));
      Assert.Empty(Titles(Api("reviews", "-pr", project, "-c", "no such comment")));
      Assert.Empty(Titles(Api("reviews", "-pr", project, "-r", "no-such-revision")));
      Assert.Single(Titles(Api("reviews", "-pr", project, "-limit", "1")));
      Assert.Empty(Titles(Api("reviews", "-pr", "no such project")));

      var verbose = Api("reviews", "-pr", project, "-t", "first", "-v");
      Assert.True(verbose.ExitCode == ApiTests.Success, verbose.ToString());
      string[] lines = verbose.OutputLines;
      int reviewer = Array.IndexOf(lines, "        Name  " + seed.John.FullName);
      Assert.True(reviewer > 0, verbose.Output);
      Assert.Equal("        Id  " + seed.John.Id, lines[reviewer - 1]);
      Assert.Equal("        Role  Reviewer", lines[reviewer + 1]);
      Assert.Equal("        Status  Pending", lines[reviewer + 2]);
      Assert.Contains("    Participants", lines);
      Assert.Contains("    Repositories", lines);
      Assert.Contains("      Total  0", lines);
      Assert.Contains("      DefectsOpen  0", lines);
    }

    [Fact]
    public void XmlOutputIsAnElementPerSectionAndField()
    {
      var run = Api("reviews", "-pr", seed.Project.Name, "-xml", "-utf8");

      Assert.True(run.ExitCode == ApiTests.Success, run.ToString());
      XElement root = XDocument.Parse(run.Output).Root;
      Assert.Equal("Reviews", root.Name.LocalName);
      Assert.Equal(new[] { "Api first review", "Api second review" }, root.Elements("Review").Select(r => (string)r.Element("Title")).OrderBy(t => t).ToArray());
      Assert.All(root.Elements("Review"), r => Assert.Equal(seed.Project.Name, (string)r.Element("ProjectName")));

      var users = Api("users", "-xml");
      Assert.True(users.ExitCode == ApiTests.Success, users.ToString());
      XElement jane = XDocument.Parse(users.Output).Root.Elements("User").Single(u => (string)u.Element("Name") == seed.Jane.FullName);
      Assert.Equal(seed.Jane.Id.ToString(), (string)jane.Element("Id"));
    }

    [Fact]
    public void AUserLogsInWithLoginAndPasswordAndABadValueOrNoServerGiveTheirExitCodes()
    {
      var jane = ApiRun.Start("users", "-s", server.Url, "-l", seed.Jane.Name, "-pw", "jane secret");
      Assert.True(jane.ExitCode == ApiTests.Success, jane.ToString());
      Assert.Contains("    Name  " + seed.Jane.FullName, jane.OutputLines);

      var badStatus = Api("reviews", "-st", "Nonsense");
      Assert.True(badStatus.ExitCode == ApiTests.BadArgument, badStatus.ToString());
      Assert.Contains("'Nonsense'", badStatus.Error);
      Assert.Equal("reviews", badStatus.OutputLines.Last());

      var none = ApiRun.Start("users", "-s", "http://127.0.0.1:" + ApiSeed.ClosedPort() + "/ra/server/", "-l", ServerFixture.AdminLogin, "-pw", ServerFixture.AdminLogin);
      Assert.True(none.ExitCode == ApiTests.EndpointNotFound, none.ToString());
    }

    [Fact]
    public void AWrongPasswordExitsWithTheCodeForARefusedLogin()
    {
      // The server answers InvalidLogin (LoginFailed); the program exits with EndpointNotFound for it.
      var wrong = ApiRun.Start("users", "-s", server.Url, "-l", seed.Jane.Name, "-pw", "wrong");

      Assert.True(wrong.ExitCode == ApiTests.EndpointNotFound, wrong.ToString());
      Assert.Contains("Invalid credentials", wrong.Error);
      Assert.DoesNotContain("Users", wrong.OutputLines);
    }

    private ApiRun Api(params string[] arguments)
    {
      return ApiRun.Start(arguments.Concat(new[] { "-s", server.Url, "-l", ServerFixture.AdminLogin, "-pw", ServerFixture.AdminLogin }).ToArray());
    }

    private static string[] Titles(ApiRun run)
    {
      Assert.True(run.ExitCode == ApiTests.Success, run.ToString());
      return run.OutputLines.Where(l => l.StartsWith("    Title  ", StringComparison.Ordinal)).Select(l => l.Substring(11)).ToArray();
    }
  }

  /// <summary>
  /// The data an API test reads, saved through the service as the administrator; Remove deletes it the same way.
  /// </summary>
  internal sealed class ApiSeed
  {
    public User Jane { get; private set; }

    public User John { get; private set; }

    public User Gone { get; private set; }

    public Project Project { get; private set; }

    public Repository Repository { get; private set; }

    public static ApiSeed Save(ServerFixture server)
    {
      string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
      var seed = new ApiSeed();
      seed.Jane = NewUser("jane." + tag, "Api Jane " + tag, "jane@example.org", "jane secret");
      seed.John = NewUser("john." + tag, "Api John " + tag, "john@example.org", "john secret");
      seed.Gone = NewUser("gone." + tag, "Api Gone " + tag, "gone@example.org", "gone");
      seed.Gone.IsDeleted = true;
      seed.Project = new Project { Id = Guid.NewGuid(), Name = "Api Project " + tag, RowInfo = RowInfo.Now };
      seed.Repository = new Repository
      {
        Id = Guid.NewGuid(),
        ProjectId = seed.Project.Id,
        Description = "api repository",
        DefaultWorkingDirectory = "/work/api",
        Info = new RepositoryInfo { Type = RepositoryType.Git, Host = "git.example.org", RemoteDirectory = "/srv/api.git" },
        RowInfo = RowInfo.Now
      };

      var hierarchy = new HierarchyData
      {
        Users = new[] { seed.Jane, seed.John, seed.Gone },
        Projects = new[]
        {
          new ProjectInfo
          {
            Project = seed.Project,
            Users = new[] { NewMember(seed.Project, seed.Jane, ProjectRole.Owner), NewMember(seed.Project, seed.John, ProjectRole.Member) },
            Repositories = new[] { seed.Repository }
          }
        }
      };

      IReviewAssistantService channel = server.CreateChannel();
      try
      {
        Check(channel.SendHierarchy(server.AdminLoginInfo, hierarchy), server);

        // Jane, the project's owner, opens both reviews; John reviews the first.
        LoginInfo jane = ServerFixture.Login(seed.Jane.Name, "jane secret");
        ReviewInfo first = NewReview(seed.Project, seed.Jane, "Api first review");
        first.Reviewers = new[] { new Reviewer { Id = Guid.NewGuid(), ReviewId = first.Review.Id, UserId = seed.John.Id, Status = ReviewerStatus.Pending } };
        Check(channel.SendReview(jane, ref first), server);
        ReviewInfo second = NewReview(seed.Project, seed.Jane, "Api second review");
        Check(channel.SendReview(jane, ref second), server);
      }
      finally
      {
        ServerFixture.CloseChannel(channel);
      }

      return seed;
    }

    public void Remove(ServerFixture server)
    {
      Project.IsDeleted = true;
      Jane.IsDeleted = true;
      John.IsDeleted = true;
      IReviewAssistantService channel = server.CreateChannel();
      try
      {
        Check(channel.SendHierarchy(server.AdminLoginInfo, new HierarchyData { Projects = new[] { new ProjectInfo { Project = Project } } }), server);
        Check(channel.SendHierarchy(server.AdminLoginInfo, new HierarchyData { Users = new[] { Jane, John } }), server);
      }
      finally
      {
        ServerFixture.CloseChannel(channel);
      }
    }

    /// <summary>
    /// A local port nothing listens on.
    /// </summary>
    public static int ClosedPort()
    {
      var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
      listener.Start();
      int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
      listener.Stop();
      return port;
    }

    private static void Check(OperationResult result, ServerFixture server)
    {
      Assert.True(result.IsOk, result + "\n" + server.Output);
    }

    private static User NewUser(string name, string fullName, string email, string password)
    {
      return new User
      {
        Id = Guid.NewGuid(),
        Name = name,
        FullName = fullName,
        Email = email,
        Password = PasswordEncodeHelper.EncodePassword(password),
        RowInfo = RowInfo.Now
      };
    }

    private static ProjectUser NewMember(Project project, User user, ProjectRole role)
    {
      return new ProjectUser { Id = Guid.NewGuid(), ProjectId = project.Id, UserId = user.Id, Role = role, RowInfo = RowInfo.Now };
    }

    private static ReviewInfo NewReview(Project project, User author, string title)
    {
      var review = new Review { Id = Guid.NewGuid(), Title = title, Status = ReviewStatus.Pending, ProjectId = project.Id, AuthorId = author.Id, RowInfo = RowInfo.Now };
      return new ReviewInfo
      {
        Review = review,
        Repositories = new ReviewRepository[0],
        Editions = new ReviewEdition[0],
        FileItems = new FileItem[0],
        Reviewers = new Reviewer[0],
        Assignees = new ReviewAssignee[0],
        Watchers = new Watcher[0]
      };
    }
  }

  /// <summary>
  /// One run of ReviewAssistant.Api.exe (copied beside the tests by the project reference).
  /// </summary>
  internal sealed class ApiRun
  {
    public int ExitCode { get; private set; }

    public string Output { get; private set; }

    public string Error { get; private set; }

    private string Line { get; set; }

    public string[] OutputLines
    {
      get { return Output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.TrimEnd('\r')).ToArray(); }
    }

    public static ApiRun Start(params string[] arguments)
    {
      string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReviewAssistant.Api.exe");
      string line = string.Join(" ", arguments.Select(Quote));
      var info = Type.GetType("Mono.Runtime") != null
        ? new ProcessStartInfo("mono", Quote(exe) + " " + line)
        : new ProcessStartInfo(exe, line);
      info.UseShellExecute = false;
      info.RedirectStandardOutput = true;
      info.RedirectStandardError = true;
      info.StandardOutputEncoding = new UTF8Encoding(false);
      info.StandardErrorEncoding = new UTF8Encoding(false);
      info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;

      using (var process = Process.Start(info))
      {
        var error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        if (!process.WaitForExit(120000))
        {
          process.Kill();
          throw new TimeoutException("ReviewAssistant.Api " + line);
        }

        return new ApiRun { ExitCode = process.ExitCode, Output = output, Error = error.Result, Line = line };
      }
    }

    public override string ToString()
    {
      return "ReviewAssistant.Api " + Line + "\nexit code " + ExitCode + "\n" + Output + Error;
    }

    private static string Quote(string argument)
    {
      return argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '"' }) < 0 ? argument : "\"" + argument.Replace("\"", "\\\"") + "\"";
    }
  }
}
