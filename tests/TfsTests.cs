using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Threading;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.TeamFoundation;
using Devart.ReviewAssistant.VersionControl;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Common;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.VisualStudio.Shell.Interop;
using Xunit;
using ProjectInfo = Devart.ReviewAssistant.Contracts.ProjectInfo;
using TfsConnection = Devart.ReviewAssistant.TeamFoundation.TfsConnection;
using TfsProjectInfo = Microsoft.TeamFoundation.Server.ProjectInfo;

namespace Devart.ReviewAssistant.Tests
{
  /// <summary>
  /// The TFS integration (009) against the TFS client stand-in under stubs/TeamFoundation, whose version
  /// control and identities live in memory (InMemoryTeamFoundationServer): the names 010's and 002's
  /// factories load by reflection, the TFS connection, the TFS users and teams, the project import, and the
  /// check-in policy's decision answered from the stand-in's workspace and the real server (013) through
  /// the store (008).
  /// </summary>
  [Collection(ServerCollection.Name)]
  public class TfsTests : IDisposable
  {
    private const string TeamProject = "$/PolicyProject";

    private readonly ServerFixture _server;
    private readonly string _root = Path.Combine(Path.GetTempPath(), "ra-tfs-" + Guid.NewGuid().ToString("N"));
    private readonly Uri _collectionUri = new Uri("http://tfs-" + Guid.NewGuid().ToString("N") + ".test:8080/tfs/DefaultCollection");
    private readonly InMemoryTeamFoundationServer _tfs;

    public TfsTests(ServerFixture server)
    {
      _server = server;
      Directory.CreateDirectory(_root);
      _tfs = InMemoryTeamFoundationServer.Start(_collectionUri);
      StoreHost.Start();
    }

    public void Dispose()
    {
      _tfs.Dispose();
      try
      {
        Directory.Delete(_root, true);
      }
      catch (IOException)
      {
      }
    }

    [Fact]
    public void TheFactoriesFindTheTfsClassesByTheNamesTheyLoad()
    {
      // 010: the connection type for RepositoryType.TFS and the revision provider it registers.
      var info = new RepositoryInfo { Type = RepositoryType.TFS, Host = _collectionUri.ToString(), RemoteDirectory = TeamProject };
      using (VCConnection connection = VCConnectionFactory.CreateConnection(info, _root))
        Assert.IsType<TfsConnection>(connection);
      Assert.IsType<TfsRevisionProvider>(GlobalServiceProvider.GetService<ITfsRevisionProvider>());

      // 002: the project importer (Constants) and the TFS integration.
      Assert.IsType<TfsProjectImporter>(ProjectsImportFactory.CreateImporter());
      // TfsIntegration's constructor opens the TFS project picker, which the stand-in cannot show: the
      // factory found the class and ran its constructor.
      TargetInvocationException error = Assert.Throws<TargetInvocationException>(() => IntegrationFactory.CreateIntegration(IntegrationSystem.TeamFoundationServer));
      Assert.IsType<TeamFoundationServiceUnavailableException>(error.InnerException);
      Assert.Contains(typeof(TfsIntegration).FullName, error.InnerException.StackTrace);

      Assembly tfsAssembly = typeof(TfsConnection).Assembly;
      Assert.Equal("Devart.ReviewAssistant.VersionControl.Tfs", tfsAssembly.GetName().Name);
    }

    [Fact]
    public void TheConnectionReadsChangesetsAndTheirChangesFromTheServer()
    {
      string work = Path.Combine(_root, "history");
      Workspace workspace = CreateWorkspace("history", work);
      File.WriteAllText(Path.Combine(work, "a.txt"), "one\n");
      File.WriteAllText(Path.Combine(work, "r.txt"), "rename me\n");
      workspace.PendAdd(Path.Combine(work, "a.txt"));
      workspace.PendAdd(Path.Combine(work, "r.txt"));
      int first = workspace.CheckIn(workspace.GetPendingChanges(), "first");
      File.WriteAllText(Path.Combine(work, "a.txt"), "one\ntwo\n");
      workspace.PendEdit(Path.Combine(work, "a.txt"));
      workspace.PendRename(Path.Combine(work, "r.txt"), Path.Combine(work, "s.txt"));
      int second = workspace.CheckIn(workspace.GetPendingChanges(), "second");

      var info = new RepositoryInfo { Type = RepositoryType.TFS, Host = _collectionUri.ToString(), RemoteDirectory = TeamProject };
      using (VCConnection connection = VCConnectionFactory.CreateConnection(info, work))
      {
        var errors = new List<string>();
        connection.Error += (sender, e) => errors.Add(e.Exception.ToString());

        VCOperationResult<VCRevision[]> revisions = connection.GetRevisions(new VCRevisionsFilter(string.Empty));
        Assert.True(revisions.ResultType == VCOperationResultType.Success, string.Join("\n", errors));
        // Newest first, down to the changeset that made the team project's folder.
        Assert.Equal(new[] { "second", "first", "team project" }, revisions.Value.Select(r => r.Description).ToArray());
        Assert.Equal(second.ToString(), revisions.Value[0].Id);

        Assert.Equal(new[] { "a.txt added", "r.txt added" }, Changes(connection, first.ToString(), errors));
        Assert.Equal(new[] { "a.txt modified", "s.txt added from r.txt" }, Changes(connection, second.ToString(), errors));

        // One file's history, asked by its path in the repository.
        VCOperationResult<VCRevision[]> history = connection.GetRevisions(new VCRevisionsFilter(null, 0, null, null, "a.txt"));
        Assert.True(history.ResultType == VCOperationResultType.Success, string.Join("\n", errors));
        Assert.Equal(new[] { "second", "first" }, history.Value.Select(r => r.Description).ToArray());
      }
    }

    [Fact]
    public void ThePolicyPassesOnlyFilesCoveredByAnAcceptedReview()
    {
      string work = Path.Combine(_root, "policy");
      Workspace workspace = CreateWorkspace("policy", work);
      string covered = Path.Combine(work, "Covered.cs");
      string other = Path.Combine(work, "Other.cs");
      File.WriteAllText(covered, "class Covered { }\n");
      File.WriteAllText(other, "class Other { }\n");
      workspace.PendAdd(covered);
      workspace.PendAdd(other);
      workspace.CheckIn(workspace.GetPendingChanges(), "initial");

      // The edit the review covers.
      File.WriteAllText(covered, "class Covered { int reviewed = " + Environment.TickCount + "; }\n");
      workspace.PendEdit(covered);

      // On the review server: a project with the TFS repository and a review of the edited file.
      Guid adminId = AdminId();
      var project = new Project { Id = Guid.NewGuid(), Name = "TFS policy project" };
      project.Users.Add(new ProjectUser { Id = Guid.NewGuid(), ProjectId = project.Id, UserId = adminId, Role = ProjectRole.Owner });
      var repository = new Repository
      {
        Id = Guid.NewGuid(),
        ProjectId = project.Id,
        Description = "PolicyProject",
        DefaultWorkingDirectory = work,
        Info = new RepositoryInfo { Type = RepositoryType.TFS, Host = _collectionUri.ToString(), RemoteDirectory = TeamProject }
      };
      project.Repositories.Add(repository);
      AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, Hierarchy(project))));
      string cacheFile = Path.Combine(ProductPaths.UserAppDataFolder, "ReviewCache.xml");
      byte[] savedCache = File.Exists(cacheFile) ? File.ReadAllBytes(cacheFile) : null;
      try
      {
        ReviewInfo review = NewReview(project.Id, repository.Id, adminId, "Covered.cs");
        AssertOk(Call(s => s.SendReview(_server.AdminLoginInfo, ref review)));

        var policy = new CodeMustBeReviewedPolicy();
        var services = new ShellServices();

        // The store not connected yet: the policy starts the sync and, on the UI thread, does not wait
        // for it (the sync ends on that same thread).
        StoreHost.LogIn(_server.Url, ServerFixture.AdminLogin, PasswordEncodeHelper.EncodePassword(ServerFixture.AdminLogin));
        DateTime started = DateTime.Now;
        Assert.Equal(new[] { ResourceAccessor.CodeMustBeReviewedPolicyMessageNotInstalled() }, Evaluate(policy, workspace, services));
        Assert.True(DateTime.Now - started < TimeSpan.FromSeconds(30), "The policy waited on the UI thread.");
        Assert.True(services.Shell.PackageLoaded);
        StoreHost.Sync();

        // The review as the store has it, saved into the review cache as the review window's save does
        // for a review the policy made of TFS changes (AddResolvedInPolicyRepositories, then Update).
        StoreHost.Run(() =>
        {
          Review stored = Storage.Instance.Reviews.GetItemById(review.Review.Id);
          Assert.NotNull(stored);
          Assert.Equal(work, stored.Repositories.Single().Repository.WorkingDirectory);
          ReviewCache.AddResolvedInPolicyRepositories(new[] { repository.Id });
          ReviewCache.Update(stored);
        });

        // The covered file while the review is open: not accepted yet.
        Assert.Equal(new[] { ResourceAccessor.CodeMustBeReviewedPolicyMessageNotApproved() }, Evaluate(policy, workspace, services));

        // The moderator closes the review: the same change passes.
        review.Review.Status = ReviewStatus.Closed;
        AssertOk(Call(s => s.SendReview(_server.AdminLoginInfo, ref review)));
        Assert.Empty(Evaluate(policy, workspace, services));

        // A file the review does not cover, alone or beside the covered one: not reviewed.
        File.WriteAllText(other, "class Other { int unreviewed; }\n");
        workspace.PendEdit(other);
        Assert.Equal(new[] { ResourceAccessor.CodeMustBeReviewedPolicyMessageNotIntegrated() }, Evaluate(policy, workspace, services));
        Assert.Equal(new[] { ResourceAccessor.CodeMustBeReviewedPolicyMessageNotIntegrated() },
          Evaluate(policy, workspace, services, workspace.GetPendingChanges().Where(c => c.LocalItem == other).ToArray()));

        // The covered file edited again after the review: not the reviewed content.
        workspace.Undo(workspace.GetPendingChanges().Where(c => c.LocalItem == other).ToArray());
        File.AppendAllText(covered, "// changed after the review\n");
        Assert.Equal(new[] { ResourceAccessor.CodeMustBeReviewedPolicyMessageNotIntegrated() }, Evaluate(policy, workspace, services));
      }
      finally
      {
        project.IsDeleted = true;
        AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, Hierarchy(project))));
        if (savedCache != null)
          File.WriteAllBytes(cacheFile, savedCache);
        else if (File.Exists(cacheFile))
          File.Delete(cacheFile);
      }
    }

    [Fact]
    public void TheIntegrationListsTheTeamsAndTheUsersOfTheSelectedProjects()
    {
      TfsProjectInfo[] projects = AddTeamProjectsAndUsers("Ann", "Bob", "Carl");
      var integration = new TfsIntegration(new TfsTeamProjectCollection(_collectionUri), projects);

      // Integration.GetLocations and GetUsers wrap these in their error dialog (WPF, not loaded under Mono).
      var locations = (IntegrationLocation[])IntegrationStep("GetLocationsInternal").Invoke(integration, null);
      Assert.Same(integration.GetDefaultLocation(), locations[0]);
      Assert.Equal(new[] { "Web" }, locations.Skip(1).Select(l => l.Name).ToArray());

      // The default location: the users of both projects' groups, each with the projects that hold them.
      Assert.Equal(new[] { "Ann: OtherProject, PolicyProject", "Bob: PolicyProject", "Carl: OtherProject" }, Users(integration, locations[0], null));
      // A team: its members, in its project.
      Assert.Equal(new[] { "Bob: PolicyProject" }, Users(integration, locations[1], null));
      // A filter matches the name or the project.
      Assert.Equal(new[] { "Ann: OtherProject, PolicyProject", "Carl: OtherProject" }, Users(integration, locations[0], "other"));

      var carl = (IntegrationUser[])IntegrationStep("GetUsersInternal").Invoke(integration, new object[] { locations[0], "carl" });
      Assert.Equal(new[] { "carl-account", "carl@tfs.test", _collectionUri.ToString() }, new[] { carl.Single().ShortLogOn, carl.Single().Mail, carl.Single().ExternalServerUrl });
    }

    [Fact]
    public void TheImportedProjectReachesTheServerWithItsRepositoryAndMembers()
    {
      CreateWorkspace("import", Path.Combine(_root, "import"));
      // In TFS: the review server's administrator and a user it doesn't have yet in PolicyProject, and
      // one more user only in OtherProject, which is not imported.
      TfsProjectInfo[] projects = AddTeamProjectsAndUsers(ServerFixture.AdminLogin, "tfs-import-member", "tfs-other-member");
      Guid adminId = AdminId();
      Guid projectId = Guid.Empty;
      User member = null;
      try
      {
        StoreHost.LogIn(_server.Url, ServerFixture.AdminLogin, PasswordEncodeHelper.EncodePassword(ServerFixture.AdminLogin));
        StoreHost.Sync();

        // The import's steps after its dialogs, for the team project as the project picker gives it.
        var selection = new TfsProjectSettings(projects.Where(p => p.Name == "PolicyProject").ToArray(), new TfsTeamProjectCollection(_collectionUri));
        projectId = StoreHost.Run(() =>
        {
          object[] arguments = { selection, null };
          Assert.True((bool)ImporterStep("GetProjects").Invoke(new TfsProjectImporter(), arguments));
          Project project = ((Dictionary<Project, TfsProjectInfo>)arguments[1]).Keys.Single();
          Type importMode = typeof(TfsProjectImporter).GetNestedType("ImportMode", BindingFlags.NonPublic);
          var users = (Dictionary<User, string[]>)ImporterStep("ImportUsers").Invoke(null, new[] { selection, Enum.Parse(importMode, "ImportUsersFromOnlySelectedProjects") });
          member = users.Keys.Single(u => u.Id != adminId);
          Assert.Same(Storage.Instance.CurrentUser, users.Keys.Single(u => u.Id == adminId));
          ImporterStep("AddProjectUsers").Invoke(null, new object[] { project, users.Where(pair => pair.Value.Contains("PolicyProject")).Select(pair => pair.Key).ToList() });
          // The store's own project keeps them too.
          Assert.Same(project, Storage.Instance.Projects.GetItemById(project.Id));
          Assert.Equal(new[] { 1, 2 }, new[] { project.Repositories.Count, project.Users.Count });
          // Importing the team project again finds the same project and adds no second repository.
          arguments = new object[] { selection, null };
          Assert.True((bool)ImporterStep("GetProjects").Invoke(new TfsProjectImporter(), arguments));
          Assert.Same(project, ((Dictionary<Project, TfsProjectInfo>)arguments[1]).Keys.Single());
          Assert.Single(project.Repositories);
          return project.Id;
        });

        ProjectInfo onServer = ServerProject(projectId);
        Repository repository = onServer.Repositories.Single(r => !r.IsDeleted);
        Assert.Equal(RepositoryType.TFS, repository.Info.Type);
        Assert.Equal(_collectionUri.ToString(), repository.Info.Host);
        Assert.Equal(TeamProject, repository.Info.RemoteDirectory);
        Assert.Equal(ProjectRole.Owner, onServer.Users.Single(u => u.UserId == adminId).Role);
        Assert.Equal(ProjectRole.Member, onServer.Users.Single(u => u.UserId == member.Id).Role);
        Assert.Equal(2, onServer.Users.Length);
        // The new user was created on the server from its TFS identity.
        User created = ServerData().HierarchyData.Users.Single(u => u.Id == member.Id);
        Assert.Equal(new[] { "tfs-import-member-account", "tfs-import-member", "tfs-import-member@tfs.test" }, new[] { created.Name, created.FullName, created.Email });

        // Still there after the store's next sync.
        StoreHost.Sync();
        StoreHost.Run(() =>
        {
          Project synced = Storage.Instance.Projects.GetItemById(projectId);
          Assert.Equal(repository.Id, synced.Repositories.Single().Id);
          Assert.Equal(2, synced.Users.Count);
        });
      }
      finally
      {
        if (projectId != Guid.Empty)
        {
          Project project = ServerProject(projectId).Project;
          project.IsDeleted = true;
          AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, new HierarchyData { Projects = new[] { new ProjectInfo { Project = project } } })));
        }
        User created = member == null ? null : ServerData().HierarchyData.Users.SingleOrDefault(u => u.Id == member.Id);
        if (created != null)
        {
          created.IsDeleted = true;
          AssertOk(Call(s => s.SendHierarchy(_server.AdminLoginInfo, new HierarchyData { Users = new[] { created } })));
        }
      }
    }

    /// <summary>
    /// The team projects PolicyProject and OtherProject, and the users a TFS administrator set up in them:
    /// the first two users in PolicyProject's Contributors, the second one also in its team Web, the first
    /// and the third in OtherProject's Readers. Returns the projects as the project picker gives them.
    /// </summary>
    private TfsProjectInfo[] AddTeamProjectsAndUsers(string first, string second, string third)
    {
      VersionControlServer server = new TfsTeamProjectCollection(_collectionUri).GetService<VersionControlServer>();
      CreateTeamProject(server, "PolicyProject");
      CreateTeamProject(server, "OtherProject");
      var users = new[] { first, second, third }.Select(name =>
        _tfs.AddUser(new IdentityDescriptor("Microsoft.IdentityModel.Claims.ClaimsIdentity", name + "@tfs.test"), name == ServerFixture.AdminLogin ? name : name.ToLowerInvariant() + "-account", name,
          name.ToLowerInvariant() + "@tfs.test")).ToArray();
      _tfs.AddApplicationGroup("PolicyProject", "Contributors", users[0], users[1]);
      _tfs.AddTeam("PolicyProject", "Web", users[1]);
      _tfs.AddApplicationGroup("OtherProject", "Readers", users[0], users[2]);
      return server.GetAllTeamProjects(false).Select(p => new TfsProjectInfo(p.ArtifactUri.ToString(), p.Name, ProjectState.WellFormed)).ToArray();
    }

    private static string[] Users(TfsIntegration integration, IntegrationLocation location, string filter)
    {
      return ((IntegrationUser[])IntegrationStep("GetUsersInternal").Invoke(integration, new object[] { location, filter })).Cast<TfsIntegrationUser>()
        .Select(u => u.FullName + ": " + string.Join(", ", u.ProjectNames.OrderBy(n => n, StringComparer.Ordinal)))
        .OrderBy(u => u, StringComparer.Ordinal).ToArray();
    }

    private static MethodInfo IntegrationStep(string name)
    {
      return typeof(TfsIntegration).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance);
    }

    private static MethodInfo ImporterStep(string name)
    {
      return typeof(TfsProjectImporter).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
    }

    private ProjectInfo ServerProject(Guid projectId)
    {
      return ServerData().HierarchyData.Projects.Single(p => p.Project.Id == projectId);
    }

    private ReviewAssistantData ServerData()
    {
      ReviewAssistantData data = null;
      var filter = new DataFilter { FilterType = DataFilterType.AllReviews, ProjectFilter = new ProjectFilter(true), Version = -1 };
      AssertOk(Call(s => s.GetData(_server.AdminLoginInfo, filter, out data)));
      return data;
    }

    private Workspace CreateWorkspace(string name, string localFolder)
    {
      Directory.CreateDirectory(localFolder);
      var collection = new TfsTeamProjectCollection(_collectionUri);
      VersionControlServer server = collection.GetService<VersionControlServer>();
      CreateTeamProject(server, "PolicyProject");
      Workspace workspace = server.CreateWorkspace(name, server.AuthorizedUser);
      workspace.Map(TeamProject, localFolder);
      return workspace;
    }

    /// <summary>The team project's folder, checked in from a workspace of its own, unless it is there.</summary>
    private void CreateTeamProject(VersionControlServer server, string name)
    {
      if (server.TryGetTeamProject(name) != null)
        return;
      string projectFolder = Path.Combine(_root, "project-" + name);
      Directory.CreateDirectory(projectFolder);
      Workspace creator = server.CreateWorkspace("creator-" + name, server.AuthorizedUser);
      creator.Map("$/" + name, projectFolder);
      creator.PendAdd(projectFolder);
      creator.CheckIn(creator.GetPendingChanges(), "team project");
    }

    private static string[] Changes(VCConnection connection, string revisionId, List<string> errors)
    {
      VCOperationResult<VCRevisionChange[]> result = connection.GetChanges(revisionId);
      Assert.True(result.ResultType == VCOperationResultType.Success, string.Join("\n", errors));
      return result.Value
        .Select(c => c.RelativeFilePath + " " + (c.ChangeType == FileItemOperation.Added ? "added" : c.ChangeType == FileItemOperation.Removed ? "deleted" : "modified")
          + (string.IsNullOrEmpty(c.OldRelativeFilePath) ? string.Empty : " from " + c.OldRelativeFilePath))
        .OrderBy(c => c, StringComparer.Ordinal)
        .ToArray();
    }

    /// <summary>
    /// Evaluates the policy on the store's thread (the UI thread, as Pending Changes does) for the workspace's
    /// pending changes, or the given ones, and lets the dispatcher go idle, which ends the policy's suspension
    /// of a repeated evaluation.
    /// </summary>
    private static string[] Evaluate(CodeMustBeReviewedPolicy policy, Workspace workspace, ShellServices services, PendingChange[] changes = null)
    {
      policy.Initialize(new PendingCheckin(workspace, changes ?? workspace.GetPendingChanges(), null, services));
      PolicyFailure[] failures = StoreHost.Run(() => policy.Evaluate());
      WaitForIdle();
      return failures.Select(f => f.Message).ToArray();
    }

    private static void WaitForIdle()
    {
      Dispatcher dispatcher = StoreHost.Run(() => Dispatcher.CurrentDispatcher);
      var idle = new ManualResetEvent(false);
      dispatcher.BeginInvoke(DispatcherPriority.SystemIdle, (Action)(() => idle.Set()));
      Assert.True(idle.WaitOne(TimeSpan.FromMinutes(1)), "The store's thread did not go idle.");
    }

    private static ReviewInfo NewReview(Guid projectId, Guid repositoryId, Guid userId, string file)
    {
      var review = new Review { Id = Guid.NewGuid(), Title = "TFS policy review", ProjectId = projectId, AuthorId = userId, ModeratorId = userId };
      var reviewRepository = new ReviewRepository { Id = Guid.NewGuid(), ReviewId = review.Id, RepositoryId = repositoryId };
      var edition = new ReviewEdition { Id = Guid.NewGuid(), ReviewRepositoryId = reviewRepository.Id, EditionNo = 1, RevisionsEx = "2" };
      var fileItem = new FileItem { Id = Guid.NewGuid(), ReviewEditionId = edition.Id, RelativePath = file, Operation = FileItemOperation.Modified };
      return new ReviewInfo
      {
        Review = review,
        Repositories = new[] { reviewRepository },
        Editions = new[] { edition },
        FileItems = new[] { fileItem },
        Reviewers = new[] { new Reviewer { Id = Guid.NewGuid(), ReviewId = review.Id, UserId = userId } },
        Assignees = new[] { new ReviewAssignee { Id = Guid.NewGuid(), ReviewId = review.Id, UserId = userId } },
        Watchers = new Watcher[0]
      };
    }

    private static HierarchyData Hierarchy(Project project)
    {
      return new HierarchyData
      {
        Projects = new[] { new ProjectInfo { Project = project, Users = project.Users.ToArray(), Repositories = project.Repositories.ToArray() } }
      };
    }

    private Guid AdminId()
    {
      ReviewAssistantData data = null;
      var filter = new DataFilter { FilterType = DataFilterType.AllReviews, ProjectFilter = new ProjectFilter(true), Version = -1 };
      AssertOk(Call(s => s.GetData(_server.AdminLoginInfo, filter, out data)));
      return data.HierarchyData.CurrentUserGuid;
    }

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

    private static void AssertOk(OperationResult result)
    {
      Assert.True(result.IsOk, result.Status + ": " + result.Message);
    }

    /// <summary>
    /// The services Visual Studio gives a check-in policy: its shell, which loads the Review Assistant package.
    /// </summary>
    private sealed class ShellServices : IServiceProvider
    {
      public readonly FakeShell Shell = new FakeShell();

      public object GetService(Type serviceType)
      {
        return serviceType == typeof(IVsShell) ? Shell : null;
      }
    }

    private sealed class FakeShell : IVsShell
    {
      public bool PackageLoaded;

      public int LoadPackage(ref Guid guidPackage, out IVsPackage ppPackage)
      {
        PackageLoaded = true;
        ppPackage = new FakePackage();
        return 0;
      }

      // The rest of the shell is not used by the policy.
      public int IsPackageInstalled(ref Guid guidPackage, out int pfInstalled) { throw new NotSupportedException(); }
      public int IsPackageLoaded(ref Guid guidPackage, out IVsPackage ppPackage) { throw new NotSupportedException(); }
      public int GetPackageEnum(out IEnumPackages ppenum) { throw new NotSupportedException(); }
      public int GetProperty(int propid, out object pvar) { throw new NotSupportedException(); }
      public int SetProperty(int propid, object var) { throw new NotSupportedException(); }
      public int AdviseBroadcastMessages(IVsBroadcastMessageEvents pSink, out uint pdwCookie) { throw new NotSupportedException(); }
      public int UnadviseBroadcastMessages(uint dwCookie) { throw new NotSupportedException(); }
      public int AdviseShellPropertyChanges(IVsShellPropertyEvents pSink, out uint pdwCookie) { throw new NotSupportedException(); }
      public int UnadviseShellPropertyChanges(uint dwCookie) { throw new NotSupportedException(); }
      public int LoadPackageString(ref Guid guidPackage, uint resid, out string pbstrOut) { throw new NotSupportedException(); }
      public int LoadUILibrary(ref Guid guidPackage, uint dwExFlags, out IntPtr phinstOut) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// The Review Assistant package as the shell hands it out; the policy only checks that it is there.
    /// </summary>
    private sealed class FakePackage : IVsPackage
    {
      public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp) { throw new NotSupportedException(); }
      public int QueryClose(out int pfCanClose) { throw new NotSupportedException(); }
      public int Close() { throw new NotSupportedException(); }
      public int GetAutomationObject(string pszPropName, out object ppDisp) { throw new NotSupportedException(); }
      public int CreateTool(ref Guid rguidPersistenceSlot) { throw new NotSupportedException(); }
      public int ResetDefaults(uint grfFlags) { throw new NotSupportedException(); }
      public int GetPropertyPage(ref Guid rguidPage, VSPROPSHEETPAGE[] ppage) { throw new NotSupportedException(); }
    }
  }
}
