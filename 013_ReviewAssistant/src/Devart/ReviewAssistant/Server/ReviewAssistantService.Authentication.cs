/*
 * Authenticates logins against stored users and a domain lookup, and caches each outcome under a
 * SHA-256 hash of the principal guid, user name and password. Authenticate first checks the cache.
 * On a miss it loads the non-deleted users oldest first and matches them by domain guid, by name
 * and password, or by domain credentials. CheckAdditionalUsers then applies the license user limit
 * according to where the match falls in that order. HistoryActionHandler is a base for operations
 * that run Execute and start the mail queue on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;

namespace Devart.ReviewAssistant.Server
{
  internal sealed partial class ReviewAssistantService : IReviewAssistantService, IReviewAssistantHelp
  {
    #region Private fields

    /// <summary>
    /// This is the same dictionary object as fLicenseCache, so locking either name locks one shared
    /// instance. Each value holds the status, the built login and the domain guid found for that
    /// key.
    /// </summary>
    private Dictionary<string, Tuple<OperationResultStatus, UserLogin, Guid?>> authenticationCache { get { return fLicenseCache; } }

    #endregion Private fields

    #region Private methods

    private IList<Guid> GetFilteredProjectIds(UserLogin login, ProjectFilter filter)
    {
      return this.GetFilteredProjectIds(login, filter, null);
    }
    
    /// <summary>
    /// Entries listed in projectIds are skipped. FilterType All keeps the rest, and any other type
    /// except None keeps only filter.ProjectId. For example, login ids A,B,C with projectIds {B}
    /// and All give A,C. None returns an empty list that is not wrapped as read-only.
    /// </summary>
    private IList<Guid> GetFilteredProjectIds(UserLogin login, ProjectFilter filter, IEnumerable<Guid> projectIds)
    {
      List<Guid> projectIdList = new List<Guid>();
      if (filter.FilterType == ProjectFilterType.None)
      {
        return projectIdList;
      }
      foreach (Guid currentProjectId in login.ProjectIds)
      {
        if (projectIds != null && projectIds.Contains(currentProjectId))
        {
          continue;
        }
        Guid projectId = currentProjectId;
        if (filter.FilterType == ProjectFilterType.All || filter.ProjectId == projectId)
        {
          projectIdList.Add(projectId);
        }
      }
      return ReadOnlyCollection.Create<Guid>(projectIdList);
    }

    private OperationResult Authenticate(ReviewAssistantContext context, LoginInfo loginInfo, DateTime now, out UserLogin login, out Guid? removedPrincipalGuid)
    {
      Encoding encoding = Encoding.UTF8;
      string cacheKey;
      using (SHA256Managed algorithm = new SHA256Managed())
      {
        // A null principal guid becomes an empty segment, as in "|bob|pw". Because the password is
        // part of the key, each distinct password attempt gets its own cache entry.
        cacheKey = Convert.ToBase64String(algorithm.ComputeHash(encoding.GetBytes(string.Format("{0}|{1}|{2}",
          loginInfo.PrincipalGuid == null ? String.Empty : loginInfo.PrincipalGuid.ToString(), loginInfo.UserName, loginInfo.Password))));
      }
    
      OperationResultStatus principalSearchResult;
      lock (authenticationCache)
      {
        Tuple<OperationResultStatus, UserLogin, Guid?> cache;
        // On a hit the cached status is returned stamped with the current time, and the out values
        // come from the entry.
        if (authenticationCache.TryGetValue(cacheKey, out cache))
        {
          login = cache.Item2;
          removedPrincipalGuid = cache.Item3;
          return new OperationResult(cache.Item1, now);
        }
      }
      removedPrincipalGuid = null;
      // Oldest-first order matters because CheckAdditionalUsers counts users in this order to
      // decide who is over the license limit.
      User[] users = context.Users.Where(user => !user.IsDeleted).OrderBy(user => user.RowInfo.Created).ToArray();
      principalSearchResult = OperationResultStatus.InvalidLogin;
      login = null;
      // With no active users the result is AccessDenied with setup instructions, and it is not
      // cached.
      if (users.Length == 0)
      {
        string comment = String.Join(Environment.NewLine,
          Resources.InvalidCredentialsMessage,
          Resources.InstructionsMessage_First, Resources.InstructionsMessage_Second);
        return new OperationResult(OperationResultStatus.AccessDenied, comment);
      }

      if (loginInfo.PrincipalGuid != null)
      {
        DomainUser user = DomainLookup.FindUser((Guid)loginInfo.PrincipalGuid);
        // If the domain has no user for this guid, the status stays InvalidLogin and login stays
        // null.
        if (user != null)
        {
          principalSearchResult = CheckAdditionalUsers(context, users, u => u.PrincipalGuid == user.Guid, out login);
          removedPrincipalGuid = user.Guid;
        }
      }
      else
      {
        foreach (User user in users)
        {
          if (string.Equals(user.Name, loginInfo.UserName, StringComparison.InvariantCultureIgnoreCase)
            && string.IsNullOrEmpty(PasswordEncodeHelper.DecodePassword(user.Password)))
          {
            // A matching local user with an empty decoded password and no domain guid returns
            // EmptyUserPassword before any password check, and the result is not cached.
            if (user.PrincipalGuid == null)
            {
              return new OperationResult(OperationResultStatus.EmptyUserPassword, now);
            }
          }
        }
        // The supplied password is compared directly with the stored value, and a null password
        // counts as an empty string.
        principalSearchResult = CheckAdditionalUsers(context, users, u => string.Equals(u.Name, loginInfo.UserName, StringComparison.InvariantCultureIgnoreCase) && u.Password == (loginInfo.Password ?? String.Empty), out login);
        if (principalSearchResult == OperationResultStatus.InvalidLogin)
        {
          // This fallback treats the name and the decoded password as domain credentials.
          DomainUser user = DomainLookup.FindUser(loginInfo.UserName, PasswordEncodeHelper.DecodePassword(loginInfo.Password));
          if (user != null)
          {
            principalSearchResult = CheckAdditionalUsers(context, users, u => u.PrincipalGuid == user.Guid, out login);
            removedPrincipalGuid = user.Guid;
          }
        }
      }

      lock (authenticationCache)
      {
        // Failures such as InvalidLogin and UsersLimitExceededOnLogin are stored too, so a repeat
        // of the same attempt skips the database and the domain lookup.
        authenticationCache[cacheKey] = Tuple.Create(principalSearchResult, login, removedPrincipalGuid);
      }
      
      return new OperationResult(principalSearchResult, now);
    }

    private bool HasOrHistoricalAdminInTheProject(ReviewAssistantContext context)
    {
      // True when the fixed admin id has a live membership in any non-deleted project.
      return context.ProjectUsers.Any(projectUser => !projectUser.Project.IsDeleted && !projectUser.IsDeleted && projectUser.UserId == GuidHelper.FixedAdminId);
    }

    private OperationResultStatus CheckAdditionalUsers(ReviewAssistantContext context, IEnumerable<User> users, Predicate<User> func, out UserLogin login)
    {
      // The count covers non-admin users up to and including the match, plus one when the admin is
      // in a project. Example: limit 2, admin in a project, users [admin, u1, u2]. Matching u2
      // brings the counter to 3, which is over 2.
      int usersCounter = this.HasOrHistoricalAdminInTheProject(context) ? 1 : 0;
      login = null;
      foreach (User currentUser in users)
      {
        if (currentUser.Id != GuidHelper.FixedAdminId)
        {
          ++usersCounter;
        }
        if (func(currentUser))
        {
          // login is filled in even when the limit is exceeded. The fixed admin is never rejected
          // for the limit.
          login = ServiceUtils.BuildUserLogin(context, currentUser);
          if (currentUser.Id != GuidHelper.FixedAdminId && usersCounter > ServerLicense.GetCurrent().GetUsersLimit())
          {
            return OperationResultStatus.UsersLimitExceededOnLogin;
          }
          return OperationResultStatus.Ok;
        }
      }
      return OperationResultStatus.InvalidLogin;
    }
    
    #endregion Private methods

    private abstract class HistoryActionHandler
    {
      private ReviewAssistantService service;

      private LoginInfo loginInfo;

      private DateTime now;

      protected abstract OperationResult Execute();

      public HistoryActionHandler(ReviewAssistantService service, LoginInfo loginInfo)
      {
        this.Service = service;
        this.LoginInfo = loginInfo;
        // Now is taken once at construction, and Execute and UpdateUserLastActivity both use that
        // moment.
        this.Now = DateTimeHelper.Now;
      }

      protected ReviewAssistantService Service
      {
        get { return this.service; }
        private set { this.service = value; }
      }

      protected LoginInfo LoginInfo
      {
        get { return this.loginInfo; }
        private set { this.loginInfo = value; }
      }

      protected DateTime Now
      {
        get { return this.now; }
        private set { this.now = value; }
      }

      public OperationResult Handle()
      {
        OperationResult operationResult = this.Execute();
        // The mail queue is started only after a successful Execute, and only when it is not
        // already running.
        if (operationResult.IsOk && !MailQueueService.QueueRunning())
        {
          MailQueueService.StartQueue();
        }
        return operationResult;
      }

      protected void UpdateUserLastActivity(ReviewAssistantContext ctx, Guid userId)
      {
        IQueryable<User> users = ctx.Users.Where(u => u.Id == userId);
        if (users.Count() > 0)
        {
          // When the user exists, LastActivity gets the handler's construction time. SaveChanges
          // runs either way, so it also saves any other pending changes in the context.
          users.First().LastActivity = this.Now;
        }
        ctx.SaveChanges();
      }
    }

    private sealed partial class CommentSender : HistoryActionHandler
    {
      private readonly CommentsData commentsData;
      private readonly Dictionary<Guid, int> reviewUnreadCounterIncreasment;
      private readonly Dictionary<Guid, Comment> comments = new Dictionary<Guid, Comment>();
      private readonly Dictionary<Guid, Review> reviews = new Dictionary<Guid, Review>();

      public CommentSender(ReviewAssistantService service, LoginInfo loginInfo, CommentsData commentsData) : base(service, loginInfo)
      {
        this.commentsData = commentsData;
        this.reviewUnreadCounterIncreasment = new Dictionary<Guid, int>();
      }

      /// <summary>
      /// The dictionary is returned itself, not a copy, so callers see and can change the
      /// per-review counts.
      /// </summary>
      public Dictionary<Guid, int> ReviewUnreadCounterIncreasment
      {
        get { return this.reviewUnreadCounterIncreasment; }
      }

    }
  }
}
