/*
 * Authenticates a login against the stored users and returns a status plus a user session, caching
 * each outcome under a hash of the credentials until ClearResultCache empties the cache.
 * Authentication tries a principal lookup or a name-and-password match, then falls back to a
 * directory lookup by name and password. Every match goes through SelectUserSession, which also
 * enforces the licensed account limit. Other members delete queued notification log entries,
 * filter a session's viewable project ids, and supply small projection and predicate helpers; the
 * nested ActivityLogger holds per-instance lookup caches.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Linq;
using System.Text;
using System.Threading;
using System.Data;

using System.Data.SqlClient;
using System.Data.Common;

using System.Data.Entity;
using System.Linq.Expressions;

using Devart.ReviewAssistant.Data;

using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.Common;
using System.Security.Cryptography;
using Data = Devart.ReviewAssistant.Data;
using Models = Devart.ReviewAssistant.Models;

internal sealed partial class ReviewAssistantService : IReviewAssistantService, IReviewAssistantHelp
{
  /// <summary>
  /// A null or empty list returns before any context is created; otherwise each entry's row is
  /// deleted by its log entry id and user id pair.
  /// </summary>
  private void DeleteQueuedLogEntries(List<Models.NotifyQueueLogEntry> entries)
  {
    if (entries == null || entries.Count == 0)
      return;

    using (var db = ReviewAssistantContext.Create())
    {
      ReviewAssistantContext context = db;
      // The two parameter names declared here must match the names given to each ParamValue below,
      // and both are typed as uniqueidentifier.
      var deleteCommand = context.GetDeleteCommand(db.GetTableName<Data.NotifyQueueLogEntry>(), new[]
      {
        Tuple.Create(ResourceDecoder.GetText(-1621927220), SqlDbType.UniqueIdentifier),
        Tuple.Create(ResourceDecoder.GetText(-1621927203), SqlDbType.UniqueIdentifier)
      });

      // The connection is opened explicitly so all deletes share one connection; if a delete
      // throws, rows already deleted stay deleted and finally still closes it.
      db.Database.Connection.Open();
      try
      {
        foreach (Models.NotifyQueueLogEntry entry in entries)
          db.ExecuteNonQuery(deleteCommand,
            new ParamValue(ResourceDecoder.GetText(-1621927220), entry.LogEntryId),
            new ParamValue(ResourceDecoder.GetText(-1621927203), entry.UserId));
      }
      finally
      {
        db.Database.Connection.Close();
      }
    }
  }
  private IList<Guid> GetProjectIds(UserSession userType, ProjectFilter projectFilter)
  {
    return this.GetFilteredProjectIds(userType, projectFilter, null);
  }
  /// <summary>
  /// A None filter gives an empty list, All keeps every viewable id, and any other type keeps only
  /// the filter's ProjectId; disabled ids are skipped first. Example: viewable {A,B,C}, disabled
  /// {B}, All gives {A,C}; filtering on C gives {C}.
  /// </summary>
  private IList<Guid> GetFilteredProjectIds(UserSession userType, ProjectFilter projectFilter, IEnumerable<Guid> disabledProjectIds)
  {
    List<Guid> it = new List<Guid>();

    if (projectFilter.FilterType == ProjectFilterType.None)
      return it;

    foreach (var projectId in userType.ViewableProjects)
    {
      if ((disabledProjectIds != null) && (disabledProjectIds.Contains(projectId)))
        continue;

      if ((projectFilter.FilterType == ProjectFilterType.All) || (projectFilter.ProjectId == projectId))
        it.Add(projectId);
    }

    return ReadOnlyCollection.Create<Guid>(it);
  }
  /// <summary>
  /// A cache hit returns the stored status, session and error guid without querying the database.
  /// On a directory match, operationError carries the Guid of the directory user that was found.
  /// </summary>
  private OperationResult AuthenticateUser(ReviewAssistantContext db, LoginInfo loginInfo, DateTime operationTime,
    out UserSession userType, out Guid? operationError)
  {
    // Identical principal, name and password produce the same Base64 SHA-256 key; a missing
    // principal contributes an empty first part.
    string cacheKey = Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(
      string.Format("{0}:{1}:{2}",
      loginInfo.PrincipalGuid.HasValue ? loginInfo.PrincipalGuid.Value.ToString() : string.Empty,
      loginInfo.UserName, loginInfo.Password))));

    lock (ResultCache)
    {
      Tuple<OperationResultStatus, UserSession, Guid?> cacheData;

      if (ResultCache.TryGetValue(cacheKey, out cacheData))
      {
        userType = cacheData.Item2;
        operationError = cacheData.Item3;
        return new OperationResult(cacheData.Item1, operationTime);
      }
    }

    operationError = null;

    // Creation order matters because SelectUserSession counts users in this order to decide who
    // exceeds the account limit.
    var candidates = db.Users.Where(user => !user.IsDeleted).OrderBy(user => user.RowInfo.Created).ToArray();
    OperationResultStatus authResult = OperationResultStatus.InvalidUserName;
    userType = null;

    // With no active users the result is InvalidRole with the text below, userType stays null, and
    // nothing is cached.
    if (candidates.Length == 0)
    {
      var argInvalidRole = string.Join(Environment.NewLine + Environment.NewLine,
        "Either an incorrect principal has been passed to the service or TFS/VSTS Server Integration service is unavailable.",
        "When you use the licensed version of Review Assistant, make sure that Review Assistant Server is configured correctly.",
        "How to resolve: ensure that the server is running the TFS/VSTS Server Integration service.");
      return new OperationResult(OperationResultStatus.InvalidRole, argInvalidRole);
    }

    System.Nullable<Guid> operationErrorValue;
    // A user that the principal lookup cannot find leaves authResult as InvalidUserName, and that
    // result is cached below.
    if (loginInfo.PrincipalGuid != null)
    {
      var candidate = DomainUtils.FindUser(loginInfo.PrincipalGuid.Value);

      if (candidate != null)
      {
        authResult = this.SelectUserSession(db, candidates, x => x.FullName == candidate.FullName, out userType);
        operationErrorValue = candidate.Guid;
        operationError = operationErrorValue;
      }
    }
    else
    {
      // A case-insensitive name match whose stored password decodes to empty and that has no
      // principal fails at once with InvalidPassword. This early return skips the cache.
      foreach (var candidate in candidates)
        if (string.Equals(candidate.Name, loginInfo.UserName, StringComparison.InvariantCultureIgnoreCase) &&
          String.IsNullOrEmpty(PasswordEncodeHelper.DecodePassword(candidate.Password)))
          if (!candidate.PrincipalGuid.HasValue)
            return new OperationResult(OperationResultStatus.InvalidPassword, operationTime);

      // Unlike the loop above, this name comparison is case-sensitive and compares encoded
      // passwords.
      authResult = this.SelectUserSession(db, candidates, x => x.Name == loginInfo.UserName &&
        x.Password == PasswordEncodeHelper.EncodePassword(loginInfo.Password), out userType);

      if (authResult == OperationResultStatus.InvalidUserName)
      {
        var candidate = DomainUtils.FindUser(loginInfo.UserName, PasswordEncodeHelper.DecodePassword(loginInfo.Password));

        if (candidate != null)
        {
          authResult = this.SelectUserSession(db, candidates, x => x.FullName == candidate.FullName, out userType);
          operationErrorValue = candidate.Guid;
          operationError = operationErrorValue;
        }
      }
    }

    // Failures reaching this point are cached too, so retrying the same credentials repeats the
    // status until ClearResultCache runs.
    lock (ResultCache)
      ResultCache[cacheKey] = Tuple.Create(authResult, userType, operationError);

    return new OperationResult(authResult, operationTime);
  }
  private bool HasAdminAssignment(ReviewAssistantContext db)
  {
    // Only a live assignment of the fixed admin id to a non-deleted project counts.
    return db.ProjectUsers.Any(x => !x.Project.IsDeleted && !x.IsDeleted && x.UserId == GuidHelper.FixedAdminId);
  }
  /// <summary>
  /// The first user matching the predicate gets the session. The running count starts at one if the
  /// admin is assigned and rises for each non-admin user reached. Example: with a limit of 2 and an
  /// assigned admin, users [admin, U1, U2] give U1 a count of 2 (Success) and U2 a count of 3
  /// (UserLimitError).
  /// </summary>
  private OperationResultStatus SelectUserSession(ReviewAssistantContext db, IEnumerable<Data.User> users,
    Predicate<Data.User> authenticate, out UserSession userType)
  {
    int utilizedUsersCount = this.HasAdminAssignment(db) ? 1 : 0;
    userType = null;

    foreach (var user in users)
    {
      if (user.Id != GuidHelper.FixedAdminId)
        utilizedUsersCount++;

      if (authenticate(user))
      {
        userType = ReviewHelpers.GetUserType(db, user);
        return (user.Id != GuidHelper.FixedAdminId) && (utilizedUsersCount > LicenseManager.GetProvider().GetMaxUserAccounts()) ?
          OperationResultStatus.UserLimitError : OperationResultStatus.Success;
      }
    }

    return OperationResultStatus.InvalidUserName;
  }

  /// <summary>
  /// Monitor.Exit runs only when Enter actually took the lock.
  /// </summary>
  void ClearResultCache(object sender, EventArgs e)
  {
    bool lockTaken = false;

    try
    {
      Monitor.Enter(ResultCache, ref lockTaken);
      ResultCache.Clear();
    }
    finally
    {
      if (lockTaken)
        Monitor.Exit(ResultCache);
    }
  }

  private static Models.LogEntry ToLogEntry(Data.NotifyQueueLogEntry entry)
  {
    // Maps the log entry linked from the queue row, not the queue row itself.
    return ModelMapper.ToLogEntryModel(entry.LogEntry);
  }
  private static Models.NotifyQueueLogEntry ToNotifyQueueEntry(Data.NotifyQueueLogEntry entry)
  {
    return ModelMapper.ToNotifyQueueLogEntryModel(entry);
  }
  private static string GetLowerName(Data.User user)
  {
    // A null name becomes empty; ToLower without arguments uses the current culture.
    return (user.Name ?? string.Empty).ToLower();
  }
  private static bool IsLinkedOrDeleted(Data.User user)
  {
    return user.PrincipalGuid.HasValue || user.IsDeleted;
  }
  private static Guid GetPrincipalGuid(Data.User user)
  {
    // Throws when PrincipalGuid has no value, so it is only valid for users where
    // IsUnlinkedOrDeleted is false.
    return user.PrincipalGuid.Value;
  }
  private static bool IsUnlinkedOrDeleted(Data.User user)
  {
    return !user.PrincipalGuid.HasValue || user.IsDeleted;
  }
  private static string GetLowerFullName(Data.User user)
  {
    return (user.FullName ?? string.Empty).ToLower();
  }
  private static bool IsUserDeleted(Data.User user)
  {
    return user.IsDeleted;
  }
  private static KeyValuePair<Guid, Guid> ToProjectUserPair(Data.ProjectUser projectUser)
  {
    // The key is the project id and the value is the user id.
    return new KeyValuePair<Guid, Guid>(projectUser.ProjectId, projectUser.UserId);
  }
  private static bool IsProjectUserDeleted(Data.ProjectUser projectUser)
  {
    return projectUser.IsDeleted;
  }
  private static string GetProjectName(Data.Project project)
  {
    return project.Name;
  }
  private static bool IsProjectDeleted(Data.Project project)
  {
    return project.IsDeleted;
  }
  private static Guid GetReviewId(ReviewInfo x)
  {
    return x.Review.Id;
  }
  private static Guid GetRepositoryReviewId(Data.ReviewRepository reviewRepository)
  {
    return reviewRepository.ReviewId;
  }
  private static Guid GetGroupKey(IGrouping<Guid, Data.ReviewRepository> grouping)
  {
    return grouping.Key;
  }
  /// <summary>
  /// Materializes each review's repositories so the group can be reused after enumeration.
  /// </summary>
  private static List<Data.ReviewRepository> ToRepositoryList(IGrouping<Guid, Data.ReviewRepository> grouping)
  {
    return grouping.ToList();
  }

  #region private
  private sealed partial class ActivityLogger
  {
    /// <summary>
    /// The host service is kept for the logger's other members; loginInfo and commentsData are
    /// stored as given.
    /// </summary>
    private readonly ReviewAssistantService host;
    private readonly LoginInfo loginInfo;
    private readonly CommentsData commentsData;
    private readonly Dictionary<Guid, int> numericIds;
    /// <summary>
    /// Both caches start empty per logger instance and are keyed by entity id.
    /// </summary>
    private readonly Dictionary<Guid, Data.Comment> commentCache = new Dictionary<Guid, Data.Comment>();
    private readonly Dictionary<Guid, Data.Review> reviewCache = new Dictionary<Guid, Data.Review>();

    public ActivityLogger(ReviewAssistantService worker, LoginInfo loginInfo, CommentsData commentsData)
    {
      host = worker;
      this.loginInfo = loginInfo;
      this.commentsData = commentsData;
      numericIds = new Dictionary<Guid, int>();
    }

    /// <summary>
    /// Returns the logger's own dictionary instance, so changes made by the caller are visible to
    /// the logger.
    /// </summary>
    public Dictionary<Guid, int> GetProjectCommentCounts()
    {
      return numericIds;
    }
  }
  #endregion
}
