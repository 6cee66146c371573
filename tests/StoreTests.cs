using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Xunit;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// The client's store (008) against the real server started on a fresh MariaDB database: everything the
  /// store does goes through its own code (Storage, the synchronizers, the change contexts, SyncService);
  /// the server side is seen through a separate WCF client.
  /// </summary>
  public class StoreTests : IClassFixture<ServerFixture>
  {
    private readonly ServerFixture _server;

    public StoreTests(ServerFixture server)
    {
      _server = server;
      StoreHost.Start();
    }

    // The server runs on a trial licence (3 users, 1 project): each test removes the users and the project it made.

    [Fact]
    public void LogsInAndLoadsTheHierarchyAndReviews()
    {
      // Data put on the server by another client.
      var member = NewUser("store-member");
      var project = NewProject("Store project A", AdminId(), member);
      AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, new HierarchyData { Users = new[] { member } })));
      try
      {
        AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, Hierarchy(project))));
        var review = NewReview(project.Id, "Loaded review", AdminId(), member.Id);
        ReviewInfo reviewInfo = Info(review);
        AssertOk(Call(s => s.SendReview(_server.AdminLoginInfo, ref reviewInfo)));

        StoreHost.LogIn(_server.Url, ServerFixture.AdminLogin, PasswordEncodeHelper.EncodePassword(ServerFixture.AdminLogin));
        Assert.True(StoreHost.Run(() => Storage.Instance.CheckLogin()));
        StoreHost.Sync();

        StoreHost.Run(() =>
        {
          Storage storage = Storage.Instance;
          Assert.True(storage.IsAuthenticated);
          Assert.True(storage.IsAdminAuthenticated);
          Assert.Equal(ServerFixture.AdminLogin, storage.CurrentUser.Name);
          Assert.NotNull(storage.Users.GetItemById(member.Id));

          Project loadedProject = storage.Projects.GetItemById(project.Id);
          Assert.NotNull(loadedProject);
          Assert.Equal("Store project A", loadedProject.Name);
          Assert.Equal(ProjectRole.Member, storage.Projects.GetProjectUserRole(project.Id, member.Id));
          // Options, the project's members: the role picker offers the three roles.
          var picker = new ProjectUserViewModel(loadedProject.Users.Single(u => u.UserId == member.Id));
          Assert.Equal(new[] { ProjectRole.Viewer, ProjectRole.Member, ProjectRole.Owner }, picker.Roles.Select(r => r.Value).ToArray());

          Review loadedReview = storage.Reviews.GetItemById(review.Id);
          Assert.NotNull(loadedReview);
          Assert.Equal("Loaded review", loadedReview.Title);
          Assert.Equal(reviewInfo.Review.NumericId, loadedReview.NumericId);
          Assert.NotNull(storage.Reviews.GetReviewer(review.Id, member.Id));

          // The review's status as a review link asks for it: project, review number, no comment.
          ReviewStatusData status = storage.GetReviewStatus(project.Id.ToString(), loadedReview.NumericId, 0);
          Assert.NotNull(status);
          Assert.Equal(project.Id, status.ProjectId);
          Assert.Equal(review.Id, status.ReviewId);
        });
      }
      finally
      {
        Remove(project, member);
      }
    }

    [Fact]
    public void ReviewAndCommentCommittedThroughTheStoreReachTheServerAndComeBack()
    {
      StoreHost.LogIn(_server.Url, ServerFixture.AdminLogin, PasswordEncodeHelper.EncodePassword(ServerFixture.AdminLogin));
      StoreHost.Sync();
      Guid adminId = StoreHost.Run(() => Storage.Instance.CurrentUser.Id);
      var project = NewProject("Store project B", adminId, null);

      // The project, a review and a comment, each added to the change contexts and committed from there.
      OperationResult result = StoreHost.Run(() =>
      {
        ChangeContexts.Projects.AddItem(project);
        return ChangeContexts.Projects.CommitItem(project);
      });
      AssertOk(result);
      try
      {
        var review = NewReview(project.Id, "Committed review", adminId, adminId);
        result = StoreHost.Run(() =>
        {
          ChangeContexts.Reviews.AddItem(review);
          return ChangeContexts.Reviews.CommitItem(review);
        });
        AssertOk(result);

        var comment = new Comment { Id = Guid.NewGuid(), ProjectId = project.Id, ReviewId = review.Id, AuthorId = adminId, Text = "A comment from the store" };
        result = StoreHost.Run(() =>
        {
          ChangeContexts.Comments.AddItem(comment);
          return ChangeContexts.Comments.CommitItem(comment);
        });
        AssertOk(result);

        StoreHost.Run(() =>
        {
          Assert.False(ChangeContexts.Reviews.IsItemNew(review.Id));
          Assert.NotNull(Storage.Instance.Reviews.GetItemById(review.Id));
          Assert.NotNull(Storage.Instance.Comments.GetItemById(comment.Id));
        });

        // On the server, read by another client.
        ReviewAssistantData data = ReadAll();
        ReviewInfo serverReview = data.ReviewsData.Reviews.Single(r => r.Review.Id == review.Id);
        Assert.Equal("Committed review", serverReview.Review.Title);
        Comment serverComment = data.CommentsData.Comments.Single(c => c.Id == comment.Id);
        Assert.Equal("A comment from the store", serverComment.Text);
        Assert.Equal(review.Id, serverComment.ReviewId);

        // And back through the store's next sync.
        StoreHost.Sync();
        StoreHost.Run(() =>
        {
          Review synced = Storage.Instance.Reviews.GetItemById(review.Id);
          Assert.NotNull(synced);
          Assert.Equal("Committed review", synced.Title);
          Assert.Equal(serverReview.Review.NumericId, synced.NumericId);
          Comment syncedComment = Storage.Instance.Comments.GetItemById(comment.Id);
          Assert.NotNull(syncedComment);
          Assert.Equal("A comment from the store", syncedComment.Text);
          Assert.Equal(serverComment.NumericId, syncedComment.NumericId);
          Assert.Equal(review.Id, syncedComment.ReviewId);
        });
      }
      finally
      {
        // Removed through the store as well.
        AssertOk(StoreHost.Run(() => ChangeContexts.Projects.RemoveItem(Storage.Instance.Projects.GetItemById(project.Id))));
      }
      Assert.DoesNotContain(ReadAll().HierarchyData.Projects ?? new ProjectInfo[0], p => p.Project.Id == project.Id && !p.Project.IsDeleted);
    }

    [Fact]
    public void SeveralUsersCommittedAtOnceReachTheServer()
    {
      StoreHost.LogIn(_server.Url, ServerFixture.AdminLogin, PasswordEncodeHelper.EncodePassword(ServerFixture.AdminLogin));
      StoreHost.Sync();

      // As the user import commits the users it found.
      var first = NewUser("store-import-1");
      var second = NewUser("store-import-2");
      OperationResult result = StoreHost.Run(() => Storage.Instance.Users.CommitNewItems(new[] { first, second }));
      try
      {
        AssertOk(result);
        StoreHost.Run(() =>
        {
          Assert.NotNull(Storage.Instance.Users.GetItemById(first.Id));
          Assert.NotNull(Storage.Instance.Users.GetItemById(second.Id));
        });

        ReviewAssistantData data = ReadAll();
        Assert.Contains(data.HierarchyData.Users, u => u.Id == first.Id && u.Name == "store-import-1");
        Assert.Contains(data.HierarchyData.Users, u => u.Id == second.Id && u.Name == "store-import-2");

        // A user without a password sets one through the store; a set password is not overwritten.
        Assert.False(StoreHost.Run(() => Storage.Instance.SetNewPassword("store-import-1", PasswordEncodeHelper.EncodePassword("changed"))));
        _server.QueryScalar("UPDATE Users SET Password = '' WHERE Name = 'store-import-1'");
        Assert.True(StoreHost.Run(() => Storage.Instance.SetNewPassword("store-import-1", PasswordEncodeHelper.EncodePassword("changed"))));
        Assert.True(Call(s => s.CheckLogin(ServerFixture.Login("store-import-1", "changed"))).IsOk);
      }
      finally
      {
        Remove(null, first, second);
      }
    }

    [Fact]
    public void CommitRefusedByTheServerLeavesTheStoresItemAndTheNextSyncRevertsTheEdit()
    {
      // A member without the right to change the project.
      var member = NewUser("store-plain-member");
      var project = NewProject("Store project C", AdminId(), member);
      AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, new HierarchyData { Users = new[] { member } })));
      try
      {
        AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, Hierarchy(project))));

        StoreHost.LogIn(_server.Url, member.Name, PasswordEncodeHelper.EncodePassword("member-password"));
        StoreHost.Sync();
        Assert.Equal(member.Id, StoreHost.Run(() => Storage.Instance.CurrentUser.Id));

        // Renamed in the change context and committed: the server refuses it.
        Project edited = null;
        OperationResult result = StoreHost.Run(() =>
        {
          edited = ChangeContexts.Projects.EditItem(Storage.Instance.Projects.GetItemById(project.Id));
          edited.Name = "Renamed by a member";
          return ChangeContexts.Projects.CommitItem(edited);
        });
        Assert.True(result.IsError);

        // The store's project is as it was; the edit is still pending in the change context.
        StoreHost.Run(() =>
        {
          Assert.Equal("Store project C", Storage.Instance.Projects.GetItemById(project.Id).Name);
          Assert.Same(edited, ChangeContexts.Projects.GetItemById(project.Id));
          Assert.Equal("Renamed by a member", ChangeContexts.Projects.GetItemById(project.Id).Name);
        });

        // A removal refused: the item is not left marked deleted.
        result = StoreHost.Run(() => ChangeContexts.Projects.RemoveItem(Storage.Instance.Projects.GetItemById(project.Id)));
        Assert.True(result.IsError);
        StoreHost.Run(() => Assert.False(Storage.Instance.Projects.GetItemById(project.Id).IsDeleted));

        // Nothing changed on the server.
        ProjectInfo serverProject = ReadAll().HierarchyData.Projects.Single(p => p.Project.Id == project.Id);
        Assert.Equal("Store project C", serverProject.Project.Name);
        Assert.False(serverProject.Project.IsDeleted);

        // The next sync reverts the pending edit of the change contexts.
        StoreHost.Sync();
        StoreHost.Run(() => Assert.Equal("Store project C", ChangeContexts.Projects.GetItemById(project.Id).Name));
      }
      finally
      {
        Remove(project, member);
      }
    }

    [Fact]
    public void AReviewsCreatorMayRemoveItInTheStoreAsTheServerAllows()
    {
      // A plain member who created a review (its author) but is not its assignee.
      var member = NewUser("store-creator");
      var project = NewProject("Store project D", AdminId(), member);
      AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, new HierarchyData { Users = new[] { member } })));
      try
      {
        AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, Hierarchy(project))));
        ReviewInfo reviewInfo = Info(NewReview(project.Id, "Created by a member", member.Id, AdminId()));
        AssertOk(Call(s => s.SendReview(_server.AdminLoginInfo, ref reviewInfo)));

        StoreHost.LogIn(_server.Url, member.Name, PasswordEncodeHelper.EncodePassword("member-password"));
        StoreHost.Sync();

        // The Board's remove command asks the store's roles, as the server asks its own.
        StoreHost.Run(() =>
        {
          IList<ReviewRole> roles;
          ReviewerStatus? status;
          AccessHelper.GetReviewRoles(Storage.Instance.Reviews.GetItemById(reviewInfo.Review.Id), out roles, out status);
          Assert.Equal(new[] { ReviewRole.Creator }, roles);
          Assert.True(ReviewWorkflow.CanRemoveReview(roles));
        });
      }
      finally
      {
        Remove(project, member);
      }
    }

    /// <summary>
    /// The options file as the extension loads it at start: a section that can't be read keeps its defaults,
    /// and the sections after it still load instead of being saved back over with their defaults.
    /// </summary>
    [Fact]
    public void OptionsAfterASectionThatCannotBeReadStillLoad()
    {
      string path = Path.GetTempFileName();
      StoreHost.Run(() =>
      {
        ReviewAssistantOptions options = ReviewAssistantOptions.Instance;
        LayoutType layout = options.LayoutOptions.Layout;
        try
        {
          options.Save(path);
          string xml = File.ReadAllText(path);
          xml = Regex.Replace(xml, "<SettingsVersion>[^<]*<", "<SettingsVersion>unreadable<");
          xml = Regex.Replace(xml, "<Layout>[^<]*<", "<Layout>" + (layout == LayoutType.OneColumn ? LayoutType.TwoColumns : LayoutType.OneColumn) + "<");
          File.WriteAllText(path, xml);

          options.Load(path);

          Assert.NotEqual(layout, options.LayoutOptions.Layout);
        }
        finally
        {
          options.LayoutOptions.Layout = layout;
          File.Delete(path);
        }
      });
    }

    private static void AssertOk(OperationResult result)
    {
      Assert.True(result.IsOk, result.Status + ": " + result.Message);
    }

    // A call made by another client of the server.
    private OperationResult Call(Func<IReviewAssistantService, OperationResult> call)
    {
      IReviewAssistantService channel = _server.CreateChannel();
      try
      {
        return call(channel);
      }
      finally
      {
        ServerFixture.CloseChannel(channel);
      }
    }

    private static User NewUser(string name)
    {
      return new User { Id = Guid.NewGuid(), Name = name, FullName = name, Password = PasswordEncodeHelper.EncodePassword("member-password") };
    }

    private Guid AdminId()
    {
      return ReadAll().HierarchyData.CurrentUserGuid;
    }

    // Everything the administrator sees, read by another client.
    private ReviewAssistantData ReadAll()
    {
      ReviewAssistantData data = null;
      AssertOk(Call(s => s.GetData(_server.AdminLoginInfo, AllReviews(), out data)));
      return data;
    }

    // Marks the project and the users deleted on the server, as another client.
    private void Remove(Project project, params User[] users)
    {
      if (project != null)
      {
        project.IsDeleted = true;
        AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, Hierarchy(project))));
      }
      foreach (User user in users)
        user.IsDeleted = true;
      AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, new HierarchyData { Users = users })));
    }

    // A project owned by the admin, with a plain member if one is given.
    private static Project NewProject(string name, Guid ownerId, User member)
    {
      var project = new Project { Id = Guid.NewGuid(), Name = name };
      project.Users.Add(new ProjectUser { Id = Guid.NewGuid(), ProjectId = project.Id, UserId = ownerId, Role = ProjectRole.Owner });
      if (member != null)
        project.Users.Add(new ProjectUser { Id = Guid.NewGuid(), ProjectId = project.Id, UserId = member.Id, Role = ProjectRole.Member });
      return project;
    }

    private static Review NewReview(Guid projectId, string title, Guid authorId, Guid reviewerId)
    {
      var review = new Review { Id = Guid.NewGuid(), ProjectId = projectId, Title = title, AuthorId = authorId };
      review.Reviewers.Add(new Reviewer { Id = Guid.NewGuid(), ReviewId = review.Id, UserId = reviewerId });
      return review;
    }

    // A review as the store sends it (ReviewsSynchronizer): every part given, empty when there is none.
    private static ReviewInfo Info(Review review)
    {
      return new ReviewInfo
      {
        Review = review,
        Reviewers = review.Reviewers.ToArray(),
        Assignees = new ReviewAssignee[0],
        Watchers = new Watcher[0],
        Repositories = new ReviewRepository[0],
        Editions = new ReviewEdition[0],
        FileItems = new FileItem[0]
      };
    }

    private static HierarchyData Hierarchy(Project project)
    {
      return new HierarchyData
      {
        Projects = new[] { new ProjectInfo { Project = project, Users = project.Users.ToArray(), Repositories = project.Repositories.ToArray() } }
      };
    }

    private static DataFilter AllReviews()
    {
      return new DataFilter { FilterType = DataFilterType.AllReviews, ProjectFilter = new ProjectFilter(true), Version = -1 };
    }
  }

  /// <summary>
  /// The store's host as the extension is one: a thread with a running WPF dispatcher, made the main thread
  /// of SafeInvoker, on which the store is used and to which SyncService hands the data it read.
  /// </summary>
  internal static class StoreHost
  {
    private static readonly object Lock = new object();
    private static readonly List<ErrorInfo> Errors = new List<ErrorInfo>();
    private static Dispatcher _dispatcher;

    public static void Start()
    {
      lock (Lock)
      {
        if (_dispatcher != null)
          return;

        var ready = new ManualResetEvent(false);
        var thread = new Thread(() =>
        {
          SafeInvoker.SetCurrentThreadAsMain();
          _dispatcher = Dispatcher.CurrentDispatcher;
          ready.Set();
          Dispatcher.Run();
        });
        thread.IsBackground = true;
        thread.Start();
        ready.WaitOne();
      }
    }

    public static T Run<T>(Func<T> func)
    {
      T result = default(T);
      Exception error = null;
      var done = new ManualResetEvent(false);
      _dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
      {
        try
        {
          result = func();
        }
        catch (Exception e)
        {
          error = e;
        }
        finally
        {
          done.Set();
        }
      }));
      Assert.True(done.WaitOne(TimeSpan.FromMinutes(2)), "The store's thread did not answer.");
      if (error != null)
        throw new InvalidOperationException("Failed on the store's thread: " + error.Message, error);
      return result;
    }

    public static void Run(Action action)
    {
      Run(() =>
      {
        action();
        return true;
      });
    }

    /// <summary>
    /// Sets the connection options as the options dialog does and drops the data of the last login.
    /// </summary>
    public static void LogIn(string url, string userName, string encodedPassword)
    {
      WaitForSync();
      Run(() =>
      {
        ReviewAssistantOptions options = ReviewAssistantOptions.Instance;
        options.ConnectionOptions.IsAutoUpdate = false;
        options.ConnectionOptions.Timeout = 120;
        options.ConnectionOptions.UseWindowsAuthentication = false;
        options.ConnectionOptions.ServerUrl = url;
        options.ConnectionOptions.UserName = userName;
        options.ConnectionOptions.Password = encodedPassword;
        options.FilterOptions.FilterType = DataFilterType.AllReviews;

        Storage.Instance.Error -= OnError;
        Storage.Instance.Error += OnError;
        // As the connection page's Disconnect does before another login.
        Storage.Instance.ClearData();
      });
      WaitForSync();
    }

    /// <summary>
    /// Runs the manual refresh and waits until the store has replaced its data.
    /// </summary>
    public static void Sync()
    {
      WaitForSync();
      int errorCount;
      lock (Errors)
        errorCount = Errors.Count;

      Run(() => Storage.Instance.GetData(true));
      WaitForSync();

      lock (Errors)
        Assert.True(Errors.Count == errorCount, "The sync failed: " + string.Join("; ", Errors.Skip(errorCount).Select(e => e.Exception.ToString())));
    }

    private static void WaitForSync()
    {
      DateTime end = DateTime.Now.AddMinutes(2);
      while (Run(() => Storage.Instance.IsInUpdate))
      {
        Assert.True(DateTime.Now < end, "The sync did not finish.");
        Thread.Sleep(100);
      }
    }

    private static void OnError(object sender, ParamEventArgs<ErrorInfo> e)
    {
      lock (Errors)
        Errors.Add(e.Param);
    }
  }
}
