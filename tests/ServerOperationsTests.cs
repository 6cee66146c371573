using System;
using System.Collections.Generic;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// The server's operations as the clients call them (one call for the comments, one for the replies, one for the
  /// positions, as the store's synchronizers send them), through the real host and a WCF channel.
  /// The fresh install has no licence: its trial allows three users besides the default administrator and one
  /// project, so every test works in the one project the scenario creates.
  /// </summary>
  public class ServerOperationsTests : IClassFixture<ServerFixture>
  {
    private static readonly object scenarioLock = new object();
    private static Scenario scenario;

    private readonly ServerFixture server;

    public ServerOperationsTests(ServerFixture server)
    {
      this.server = server;
      lock (scenarioLock)
      {
        if (scenario == null || scenario.DatabaseName != server.DatabaseName)
          scenario = new Scenario(server);
      }
    }

    /// <summary>
    /// The project P with its owner Alice, its member Bob, its viewer Carol and a git repository, sent by the
    /// default administrator.
    /// </summary>
    private sealed class Scenario
    {
      public readonly string DatabaseName;
      public readonly Guid ProjectId = Guid.NewGuid();
      public readonly Guid RepositoryId = Guid.NewGuid();
      public readonly User Alice = NewUser("alice", "Alice Owner");
      public readonly User Bob = NewUser("bob", "Bob Member");
      public readonly User Carol = NewUser("carol", "Carol Viewer");
      public ProjectInfo Project;

      public Scenario(ServerFixture server)
      {
        DatabaseName = server.DatabaseName;
        Project = new ProjectInfo
        {
          Project = new Project { Id = ProjectId, Name = "P" },
          Users = new[]
          {
            NewMember(ProjectId, Alice.Id, ProjectRole.Owner),
            NewMember(ProjectId, Bob.Id, ProjectRole.Member),
            NewMember(ProjectId, Carol.Id, ProjectRole.Viewer)
          },
          Repositories = new[] { NewRepository(RepositoryId, ProjectId, "main repository") }
        };
        OperationResult result = Call(server, s => s.SendHierarchy(server.AdminLoginInfo,
          new HierarchyData { Users = new[] { Alice, Bob, Carol }, Projects = new[] { Project } }));
        Assert.Equal(OperationResultStatus.Ok, result.Status);
      }

      public LoginInfo Login(User user)
      {
        return ServerFixture.Login(user.Name, user.Name + "-password");
      }
    }

    private static User NewUser(string name, string fullName)
    {
      return new User
      {
        Id = Guid.NewGuid(),
        Name = name,
        FullName = fullName,
        Password = PasswordEncodeHelper.EncodePassword(name + "-password"),
        Email = name + "@example.com"
      };
    }

    private static ProjectUser NewMember(Guid projectId, Guid userId, ProjectRole role)
    {
      return new ProjectUser { Id = Guid.NewGuid(), ProjectId = projectId, UserId = userId, Role = role };
    }

    private static Repository NewRepository(Guid id, Guid projectId, string description)
    {
      return new Repository
      {
        Id = id,
        ProjectId = projectId,
        Description = description,
        DefaultWorkingDirectory = "/work/" + description,
        Info = new RepositoryInfo { Type = RepositoryType.Git, Host = "https://git.example.com/" + description }
      };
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

    private T Call<T>(Func<IReviewAssistantService, T> call)
    {
      return Call(server, call);
    }

    private static void AssertOk(OperationResult result)
    {
      Assert.True(result.IsOk, result.ToString());
    }

    private static DataFilter AllData()
    {
      return new DataFilter { FilterType = DataFilterType.AllReviews, ProjectFilter = new ProjectFilter(true) };
    }

    private static ReviewsFilter AllReviews()
    {
      return new ReviewsFilter
      {
        Projects = new List<string>(), Statuses = new List<ReviewStatus>(), Users = new List<string>(),
        Roles = new List<ReviewRole>(), Titles = new List<string>(), Comments = new List<string>(),
        Revisions = new List<string>()
      };
    }

    /// <summary>
    /// A review of P by Alice (its moderator and assignee) with Bob as reviewer and Carol as watcher, holding
    /// one edition of the repository with one file.
    /// </summary>
    private ReviewInfo NewReview(string title, string revision)
    {
      var review = new Review { Id = Guid.NewGuid(), Title = title, ProjectId = scenario.ProjectId, AuthorId = scenario.Alice.Id, ModeratorId = scenario.Alice.Id };
      var repository = new ReviewRepository { Id = Guid.NewGuid(), ReviewId = review.Id, RepositoryId = scenario.RepositoryId };
      var edition = new ReviewEdition { Id = Guid.NewGuid(), ReviewRepositoryId = repository.Id, EditionNo = 1, RevisionsEx = revision };
      var file = new FileItem { Id = Guid.NewGuid(), ReviewEditionId = edition.Id, RelativePath = "src/Program.cs", Operation = FileItemOperation.Modified };
      return new ReviewInfo
      {
        Review = review,
        Repositories = new[] { repository },
        Editions = new[] { edition },
        FileItems = new[] { file },
        Reviewers = new[] { new Reviewer { Id = Guid.NewGuid(), ReviewId = review.Id, UserId = scenario.Bob.Id } },
        Assignees = new[] { new ReviewAssignee { Id = Guid.NewGuid(), ReviewId = review.Id, UserId = scenario.Alice.Id } },
        Watchers = new[] { new Watcher { Id = Guid.NewGuid(), ReviewId = review.Id, UserId = scenario.Carol.Id } }
      };
    }

    private ReviewInfo SendNewReview(string title, string revision)
    {
      ReviewInfo reviewInfo = NewReview(title, revision);
      OperationResult result = Call(s => s.SendReview(scenario.Login(scenario.Alice), ref reviewInfo));
      Assert.Equal(OperationResultStatus.Ok, result.Status);
      return reviewInfo;
    }

    private ReviewInfo ReadReview(User user, Guid reviewId, DataFilterType filterType = DataFilterType.AllReviews)
    {
      ReviewAssistantData data = null;
      var filter = new DataFilter { FilterType = filterType, ProjectFilter = new ProjectFilter(true) };
      OperationResult result = Call(s => s.GetData(scenario.Login(user), filter, out data));
      Assert.Equal(OperationResultStatus.Ok, result.Status);
      return data.ReviewsData.Reviews.Single(r => r.Review.Id == reviewId);
    }

    [Fact]
    public void SentHierarchyComesBackWithMembersRolesAndRepositories()
    {
      HierarchyData data = null;
      OperationResult result = Call(s => s.GetHierarchyData(server.AdminLoginInfo, AllData(), out data));

      Assert.Equal(OperationResultStatus.Ok, result.Status);
      Assert.Equal(GuidHelper.FixedAdminId, data.CurrentUserGuid);
      foreach (User user in new[] { scenario.Alice, scenario.Bob, scenario.Carol })
      {
        User read = data.Users.Single(u => u.Id == user.Id);
        Assert.Equal(user.Name, read.Name);
        Assert.Equal(user.FullName, read.FullName);
        Assert.False(read.IsDeleted);
      }
      ProjectInfo project = data.Projects.Single(p => p.Project.Id == scenario.ProjectId);
      Assert.Equal("P", project.Project.Name);
      Assert.Equal(ProjectRole.Owner, project.Users.Single(u => u.UserId == scenario.Alice.Id).Role);
      Assert.Equal(ProjectRole.Member, project.Users.Single(u => u.UserId == scenario.Bob.Id).Role);
      Assert.Equal(ProjectRole.Viewer, project.Users.Single(u => u.UserId == scenario.Carol.Id).Role);
      Repository repository = project.Repositories.Single(r => r.Id == scenario.RepositoryId);
      Assert.Equal(RepositoryType.Git, repository.Info.Type);
      Assert.Equal("https://git.example.com/main repository", repository.Info.Host);

      // A member sees himself, the members of his project and the project.
      HierarchyData bobsData = null;
      AssertOk(Call(s => s.GetHierarchyData(scenario.Login(scenario.Bob), AllData(), out bobsData)));
      Assert.Equal(scenario.Bob.Id, bobsData.CurrentUserGuid);
      Assert.Contains(bobsData.Projects, p => p.Project.Id == scenario.ProjectId);
      Assert.Contains(bobsData.Users, u => u.Id == scenario.Alice.Id);
    }

    [Fact]
    public void RepositoryLeftOutOfTheProjectIsSoftDeleted()
    {
      var extra = NewRepository(Guid.NewGuid(), scenario.ProjectId, "extra repository");
      ProjectInfo withExtra = new ProjectInfo
      {
        Project = scenario.Project.Project,
        Users = scenario.Project.Users,
        Repositories = scenario.Project.Repositories.Concat(new[] { extra }).ToArray()
      };
      AssertOk(Call(s => s.SendHierarchy(server.AdminLoginInfo, new HierarchyData { Projects = new[] { withExtra } })));
      AssertOk(Call(s => s.SendHierarchy(server.AdminLoginInfo, new HierarchyData { Projects = new[] { scenario.Project } })));

      HierarchyData data = null;
      AssertOk(Call(s => s.GetHierarchyData(server.AdminLoginInfo, AllData(), out data)));
      ProjectInfo project = data.Projects.Single(p => p.Project.Id == scenario.ProjectId);
      Assert.True(project.Repositories.Single(r => r.Id == extra.Id).IsDeleted);
      Assert.False(project.Repositories.Single(r => r.Id == scenario.RepositoryId).IsDeleted);
    }

    [Fact]
    public void TheTrialsLimitsRefuseAFourthUserAndASecondProject()
    {
      User dave = NewUser("dave", "Dave Extra");
      OperationResult users = Call(s => s.SendHierarchy(server.AdminLoginInfo, new HierarchyData { Users = new[] { dave } }));
      Assert.Equal(OperationResultStatus.UsersLimitExceededOnAdd, users.Status);

      Guid projectId = Guid.NewGuid();
      var second = new ProjectInfo
      {
        Project = new Project { Id = projectId, Name = "Q" },
        Users = new[] { NewMember(projectId, scenario.Alice.Id, ProjectRole.Owner) },
        Repositories = new Repository[0]
      };
      OperationResult projects = Call(s => s.SendHierarchy(server.AdminLoginInfo, new HierarchyData { Projects = new[] { second } }));
      Assert.Equal(OperationResultStatus.ProjectsLimitExceeded, projects.Status);

      HierarchyData data = null;
      AssertOk(Call(s => s.GetHierarchyData(server.AdminLoginInfo, AllData(), out data)));
      Assert.DoesNotContain(data.Users, u => u.Id == dave.Id);
      Assert.DoesNotContain(data.Projects, p => p.Project.Id == projectId);
    }

    [Fact]
    public void AMemberWritesCommentsAndRepliesButMayNotChangeOthersAndAViewerIsRefused()
    {
      // Bob (a member) may not change another user, nor the project (that takes its owner or an administrator).
      User alice = new User { Id = scenario.Alice.Id, Name = scenario.Alice.Name, FullName = "Renamed by Bob", Password = scenario.Alice.Password };
      OperationResult user = Call(s => s.SendHierarchy(scenario.Login(scenario.Bob), new HierarchyData { Users = new[] { alice } }));
      Assert.Equal(OperationResultStatus.ServerError, user.Status);
      Assert.Contains("can't change other users", user.Message);

      OperationResult project = Call(s => s.SendHierarchy(scenario.Login(scenario.Bob), new HierarchyData { Projects = new[] { scenario.Project } }));
      Assert.Equal(OperationResultStatus.ServerError, project.Status);
      Assert.Contains("no rights over the specified project", project.Message);

      // The review's reviewer Bob (a member) comments and replies; Carol (a viewer) may not comment.
      ReviewInfo review = SendNewReview("Member's comment", "r-member");
      LoginInfo bob = scenario.Login(scenario.Bob);
      var comment = new Comment { Id = Guid.NewGuid(), ProjectId = scenario.ProjectId, ReviewId = review.Review.Id, AuthorId = scenario.Bob.Id, Text = "by Bob", NumericId = -1 };
      Dictionary<Guid, int> ids = null;
      AssertOk(Call(s => s.SendComments(bob, new CommentsData { Comments = new[] { comment } }, out ids)));
      var reply = new Reply { Id = Guid.NewGuid(), CommentId = comment.Id, AuthorId = scenario.Bob.Id, Text = "Bob's reply" };
      AssertOk(Call(s => s.SendComments(bob, new CommentsData { Replies = new[] { reply } }, out ids)));
      ReviewAssistantData data = null;
      AssertOk(Call(s => s.GetData(bob, AllData(), out data)));
      Assert.Equal("by Bob", data.CommentsData.Comments.Single(c => c.Id == comment.Id).Text);
      Assert.Equal("Bob's reply", data.CommentsData.Replies.Single(r => r.Id == reply.Id).Text);

      var viewerComment = new Comment { Id = Guid.NewGuid(), ProjectId = scenario.ProjectId, ReviewId = review.Review.Id, AuthorId = scenario.Carol.Id, Text = "by Carol", NumericId = -1 };
      OperationResult comments = Call(s => s.SendComments(scenario.Login(scenario.Carol), new CommentsData { Comments = new[] { viewerComment } }, out ids));
      Assert.Equal(OperationResultStatus.ConstraintViolated, comments.Status);
      Assert.Contains("insufficient rights", comments.Message);
    }

    [Fact]
    public void SentReviewComesBackWithParticipantsRepositoriesAndFiles()
    {
      ReviewInfo sent = SendNewReview("First review", "a1b2c3");
      Assert.True(sent.Review.NumericId > 0);

      ReviewInfo read = ReadReview(scenario.Alice, sent.Review.Id);
      Assert.Equal("First review", read.Review.Title);
      Assert.Equal(sent.Review.NumericId, read.Review.NumericId);
      Assert.Equal(scenario.Bob.Id, read.Reviewers.Single().UserId);
      Assert.Equal(scenario.Alice.Id, read.Assignees.Single().UserId);
      Assert.Equal(scenario.Carol.Id, read.Watchers.Single().UserId);
      Assert.Equal(scenario.RepositoryId, read.Repositories.Single().RepositoryId);
      Assert.Equal("a1b2c3", read.Editions.Single().RevisionsEx);
      Assert.Equal("src/Program.cs", read.FileItems.Single().RelativePath);

      ReviewsApiInfo reviews = null;
      AssertOk(Call(s => s.GetReviews(scenario.Login(scenario.Alice), AllReviews(), out reviews)));
      ReviewApiInfo apiReview = reviews.Reviews.Single(r => r.Review.Id == sent.Review.Id);
      Assert.Equal(scenario.ProjectId, apiReview.Project.Id);
      Assert.Contains(apiReview.Participants, p => p.Id == scenario.Bob.Id && p.Role == ReviewRole.Reviewer);
      Assert.Equal("a1b2c3", apiReview.Repositories.Single().Revisions);

      ReviewStatusData status = null;
      AssertOk(Call(s => s.GetReviewStatus(scenario.Login(scenario.Alice), DataFilterType.AllReviews, "P", sent.Review.NumericId, 0, out status)));
      Assert.Equal(scenario.ProjectId, status.ProjectId);
      Assert.Equal(sent.Review.Id, status.ReviewId);

      Dictionary<string, RevisionInfo> revisions = null;
      AssertOk(Call(s => s.GetRevisionsInformation(scenario.RepositoryId, new[] { "a1b2c3", "unknown" }, null, out revisions)));
      Assert.Contains(sent.Review.Id, revisions["a1b2c3"].RelatedReviews);
      Assert.Empty(revisions["unknown"].RelatedReviews);

      // A change that leaves the participants as they are comes without a reviewer list: the reviewers stay.
      ReviewInfo retitled = ReadReview(scenario.Alice, sent.Review.Id);
      retitled.Review.Title = "First review, retitled";
      retitled.Reviewers = null;
      AssertOk(Call(s => s.SendReview(scenario.Login(scenario.Alice), ref retitled)));
      Assert.Equal(scenario.Bob.Id, ReadReview(scenario.Alice, sent.Review.Id).Reviewers.Single().UserId);
    }

    [Fact]
    public void AReviewWithoutReviewersIsInTheMembersListToReview()
    {
      ReviewInfo reviewInfo = NewReview("Review for any member", "d4e5f6");
      reviewInfo.Reviewers = new Reviewer[0];
      AssertOk(Call(s => s.SendReview(scenario.Login(scenario.Alice), ref reviewInfo)));

      Assert.Equal("Review for any member", ReadReview(scenario.Bob, reviewInfo.Review.Id, DataFilterType.MyToReview).Review.Title);
    }

    [Fact]
    public void TheWorkflowRefusesTransitionsItDoesNotAllow()
    {
      ReviewInfo sent = SendNewReview("Workflow review", "w1");

      // Carol only watches the review: she may not change its status.
      ReviewInfo byCarol = ReadReview(scenario.Carol, sent.Review.Id);
      byCarol.Review.Status = ReviewStatus.Closed;
      OperationResult refused = Call(s => s.SendReview(scenario.Login(scenario.Carol), ref byCarol));
      Assert.Equal(OperationResultStatus.AccessDenied, refused.Status);

      // Bob reviews it, but closing takes its moderator: the status stays.
      ReviewInfo byBob = ReadReview(scenario.Bob, sent.Review.Id);
      byBob.Review.Status = ReviewStatus.Closed;
      AssertOk(Call(s => s.SendReview(scenario.Login(scenario.Bob), ref byBob)));
      Assert.NotEqual(ReviewStatus.Closed, ReadReview(scenario.Alice, sent.Review.Id).Review.Status);

      // Alice moderates it and closes it.
      ReviewInfo byAlice = ReadReview(scenario.Alice, sent.Review.Id);
      byAlice.Review.Status = ReviewStatus.Closed;
      AssertOk(Call(s => s.SendReview(scenario.Login(scenario.Alice), ref byAlice)));
      // The open reviews' filter lists it no more; the closed reviews' filter does.
      ReviewAssistantData open = null;
      AssertOk(Call(s => s.GetData(scenario.Login(scenario.Alice), AllData(), out open)));
      Assert.DoesNotContain(open.ReviewsData.Reviews, r => r.Review.Id == sent.Review.Id);
      Assert.Equal(ReviewStatus.Closed, ReadReview(scenario.Alice, sent.Review.Id, DataFilterType.AllClosed).Review.Status);
    }

    [Fact]
    public void SentCommentsRepliesAndPositionsComeBackWithTheirNumbers()
    {
      ReviewInfo review = SendNewReview("Commented review", "c1");
      LoginInfo alice = scenario.Login(scenario.Alice);

      var comment = new Comment
      {
        Id = Guid.NewGuid(), ProjectId = scenario.ProjectId, ReviewId = review.Review.Id, AuthorId = scenario.Alice.Id,
        Text = "Check this line", Type = CommentType.Defect, Status = CommentStatus.Open, NumericId = -1,
        RepositoryId = scenario.RepositoryId, RelativePath = "src/Program.cs", Revision = "c1"
      };
      Dictionary<Guid, int> ids = null;
      Assert.Equal(OperationResultStatus.Ok, Call(s => s.SendComments(alice, new CommentsData { Comments = new[] { comment } }, out ids)).Status);
      Assert.True(ids[comment.Id] > 0);

      var reply = new Reply { Id = Guid.NewGuid(), CommentId = comment.Id, AuthorId = scenario.Alice.Id, Text = "Fixed" };
      Assert.Equal(OperationResultStatus.Ok, Call(s => s.SendComments(alice, new CommentsData { Replies = new[] { reply } }, out ids)).Status);

      var position = new CommentPosition { CommentId = comment.Id, Revision = "c1", CodeSnapEx = "10:0:10:5" };
      Assert.Equal(OperationResultStatus.Ok, Call(s => s.SendComments(alice, new CommentsData { Positions = new[] { position } }, out ids)).Status);

      ReviewAssistantData data = null;
      AssertOk(Call(s => s.GetData(alice, AllData(), out data)));
      Comment read = data.CommentsData.Comments.Single(c => c.Id == comment.Id);
      Assert.Equal("Check this line", read.Text);
      Assert.Equal(CommentType.Defect, read.Type);
      Assert.Equal(review.Review.Id, read.ReviewId);
      Assert.True(read.NumericId > 0);
      Assert.Equal("src/Program.cs", read.RelativePath);
      Assert.Equal("Fixed", data.CommentsData.Replies.Single(r => r.Id == reply.Id).Text);
      CommentPosition readPosition = data.CommentsData.Positions.Single(p => p.CommentId == comment.Id);
      Assert.Equal("c1", readPosition.Revision);
      Assert.Equal("10:0:10:5", readPosition.CodeSnapEx);

      // A newer position of the same comment and revision replaces the stored one.
      var moved = new CommentPosition { CommentId = comment.Id, Revision = "c1", CodeSnapEx = "11:0:11:5" };
      moved.RowInfo.Modified = DateTime.Now.AddDays(1);
      Assert.Equal(OperationResultStatus.Ok, Call(s => s.SendComments(alice, new CommentsData { Positions = new[] { moved } }, out ids)).Status);
      AssertOk(Call(s => s.GetData(alice, AllData(), out data)));
      Assert.Equal("11:0:11:5", data.CommentsData.Positions.Single(p => p.CommentId == comment.Id).CodeSnapEx);

      ReviewStatusData status = null;
      AssertOk(Call(s => s.GetReviewStatus(alice, DataFilterType.AllReviews, scenario.ProjectId.ToString(), review.Review.NumericId, read.NumericId, out status)));
      Assert.Equal(comment.Id, status.CommentId);
    }

    [Fact]
    public void DomainsAndLicences()
    {
      Assert.Empty(Call(s => s.GetAvailableDomains(server.AdminLoginInfo)));

      LicenseData[] licenses = null;
      AssertOk(Call(s => s.GetLicenseInformation(server.AdminLoginInfo, out licenses)));
      Assert.Empty(licenses);

      OperationResult refused = Call(s => s.SetPaidLicense("not a licence key"));
      Assert.Equal(OperationResultStatus.ServerError, refused.Status);
      Assert.Contains("License format is incorrect", refused.Message);
    }
  }
}
