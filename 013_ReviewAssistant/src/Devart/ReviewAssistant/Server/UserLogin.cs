/*
 * The objects the service's operations pass between their steps, written from their callers. The namespaced
 * copy names each under several names (the partial files were written apart); the files that use another
 * name alias it to the one here:
 *  - UserLogin, the checked caller (ServiceUtils.BuildUserLogin): Principal, Subject, RoleDefinition,
 *    SessionUser, UserAccount, CurrentUser, AccessChecker, and User in ReviewStatus/Reporter;
 *  - ServerInfo, one operation's database context, time and row version (ServiceUtils.GetServerInfo):
 *    ProjectSession;
 *  - UserProjectRole, the caller's role in the review's project: UserRights;
 *  - ReviewPermissions, the caller's roles in one review: ReviewSenderSharedContext, ReviewSendKind.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Data;
using ReviewRole = Devart.ReviewAssistant.Models.ReviewRole;

namespace Devart.ReviewAssistant.Server
{
  internal sealed class UserLogin
  {
    private readonly Guid userId;
    private readonly bool isAdmin;
    private readonly IList<Guid> projectIds;
    private readonly Dictionary<Guid, ProjectRole> projectRoles;

    public UserLogin(Guid userId, bool isAdmin, IList<Guid> projectIds, Dictionary<Guid, ProjectRole> projectRoles)
    {
      this.userId = userId;
      this.isAdmin = isAdmin;
      this.projectIds = projectIds;
      this.projectRoles = projectRoles;
    }

    public Guid Id
    {
      get { return userId; }
    }

    public Guid UserId
    {
      get { return userId; }
    }

    public Guid CurrentUserId
    {
      get { return userId; }
    }

    public bool IsAdmin
    {
      get { return isAdmin; }
    }

    /// <summary>
    /// The projects the caller sees: every project for an administrator, the projects he is a member of otherwise.
    /// </summary>
    public IList<Guid> ProjectIds
    {
      get { return projectIds; }
    }

    /// <summary>
    /// The caller's role in the project; ProjectRole.Viewer where he is no member.
    /// </summary>
    public ProjectRole GetProjectRole(Guid projectId)
    {
      ProjectRole role;
      return projectRoles.TryGetValue(projectId, out role) ? role : ProjectRole.Viewer;
    }

    public ProjectRole GetUserProjectRole(Guid projectId)
    {
      return GetProjectRole(projectId);
    }

    public ProjectRole GetProjectRoleFor(Guid projectId)
    {
      return GetProjectRole(projectId);
    }

    public ProjectRole GetProjectPermissions(Guid projectId)
    {
      return GetProjectRole(projectId);
    }

    public bool HasProjectManagerRoleFor(Guid projectId)
    {
      return GetProjectRole(projectId) == ProjectRole.Owner;
    }

    /// <summary>
    /// A caller who is no administrator sees only the users of his projects.
    /// </summary>
    public bool IsRestricted()
    {
      return !isAdmin;
    }
  }

  internal sealed class ServerInfo
  {
    private readonly ReviewAssistantContext context;
    private readonly int newVersion;
    private readonly DateTime startTime;

    public ServerInfo(ReviewAssistantContext context, int newVersion, DateTime startTime)
    {
      this.context = context;
      this.newVersion = newVersion;
      this.startTime = startTime;
    }

    /// <summary>
    /// The row version the operation's changes get.
    /// </summary>
    public int NewVersion
    {
      get { return newVersion; }
    }

    /// <summary>
    /// The operation's time: the rows' Modified (and Created, for new rows).
    /// </summary>
    public DateTime StartTime
    {
      get { return startTime; }
    }

    public ReviewAssistantContext GetDataContext()
    {
      return context;
    }

    public ReviewAssistantContext GetContext()
    {
      return context;
    }

    public ReviewAssistantContext GetEntityConnection()
    {
      return context;
    }

    public DateTime GetNow()
    {
      return startTime;
    }

    public DateTime GetCurrentTime()
    {
      return startTime;
    }

    public DateTime GetCreateTimeStamp()
    {
      return startTime;
    }

    public DateTime GetTimestamp()
    {
      return startTime;
    }

    public int GetHistoryValue()
    {
      return newVersion;
    }

    public int GetModifyTimeStamp()
    {
      return newVersion;
    }

    public int Generate()
    {
      return newVersion;
    }
  }

  internal sealed class UserProjectRole
  {
    private readonly Guid userId;
    private readonly ProjectRole projectRole;

    public UserProjectRole(Guid userId, ProjectRole projectRole)
    {
      this.userId = userId;
      this.projectRole = projectRole;
    }

    public ProjectRole GetProjectRole()
    {
      return projectRole;
    }

    public bool IsManager()
    {
      return projectRole == ProjectRole.Owner;
    }
  }

  internal sealed class ReviewPermissions
  {
    private readonly UserLogin user;
    private readonly bool isModerator;
    private readonly bool isAssignee;
    private readonly bool isReviewer;
    private readonly bool isAuthor;
    private readonly bool isProjectModerator;
    private readonly bool isWatcher;
    private readonly bool canModifyRoles;
    private readonly IList<ReviewRole> roles;

    public ReviewPermissions(UserLogin user, bool isModerator, bool isAssignee, bool isReviewer, bool isAuthor,
      bool isProjectModerator, bool isWatcher, bool canModifyRoles)
    {
      this.user = user;
      this.isModerator = isModerator;
      this.isAssignee = isAssignee;
      this.isReviewer = isReviewer;
      this.isAuthor = isAuthor;
      this.isProjectModerator = isProjectModerator;
      this.isWatcher = isWatcher;
      this.canModifyRoles = canModifyRoles;
      this.roles = ServiceUtils.GetReviewRoles(isProjectModerator, isModerator, isReviewer, isAssignee, isAuthor, isWatcher, false);
    }

    public UserLogin User
    {
      get { return user; }
    }

    public bool IsModerator()
    {
      return isModerator;
    }

    public bool IsAuthor()
    {
      return isAuthor;
    }

    public bool IsAssignee()
    {
      return isAssignee;
    }

    public bool IsReviewer()
    {
      return isReviewer;
    }

    public bool IsWatcher()
    {
      return isWatcher;
    }

    public bool IsProjectModerator()
    {
      return isProjectModerator;
    }

    public IList<ReviewRole> GetRoles()
    {
      return roles;
    }
  }
}
