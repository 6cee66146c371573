/*
 * Handles the service calls that save a client's users, projects, project members and
 * repositories, pass reviews and comments to their processors, and report or install the product
 * licence. SendHierarchy opens a context and transaction, validates the login, then reconciles the
 * sent models against every stored row in memory. It checks permissions, licence counts and
 * duplicate keys, and saves only when every check passes. Any early return skips SaveChanges and
 * ends the transaction uncommitted. The selector and filter delegates are cached in instance
 * fields on first use and reused by later calls.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Models = Devart.ReviewAssistant.Models;

internal sealed partial class ReviewAssistantService : IReviewAssistantService, IReviewAssistantHelp {
  #region Methods
  /// <summary>
  /// Sends the hierarchy.
  /// </summary>
  /// <param name="loginInfo">The login info.</param>
  /// <param name="model">The model.</param>
  public OperationResult SendHierarchy(LoginInfo loginInfo, HierarchyData model) {
    // One timestamp per call stamps every created row and every returned result, so all changes
    // from one request share a time.
    DateTime time = DateTimeHelper.Now;
    using (ReviewAssistantContext context = ReviewAssistantContext.Create()) {
      try {
        // Set only after SaveChanges succeeds, so every early return or exception ends the
        // transaction in the finally block as not committed.
        bool committed = false;
        context.BeginTransaction();
        try {
          UserSession loginCommonData;
          OperationResult result = ValidateLoginContext(context, loginInfo, time, out loginCommonData);
          if (result.IsError)
            return result;
          // Shared change context passed to every ApplyRowInfo call in this request, so all rows
          // touched here carry the same counter value.
          ActivityContext changeItems = ReviewHelpers.CreateWithNextCounter(context, time);
          //Users
          lock (ResultCache) {
            // ResultCache is instance state that other calls can use at the same time, so it is
            // cleared under its lock before any hierarchy change.
            ResultCache.Clear();
          }
          if (model.Users != null) {
            Dictionary<Guid, User> users = new Dictionary<Guid, User>();
            int count = 0;
            // Deleted users are loaded too, so a sent id that matches a soft-deleted row updates
            // that row instead of inserting a second one. Only live rows count towards the licence
            // total.
            foreach (User dataUser in context.Users) {
              users.Add(dataUser.Id, dataUser);
              if (!dataUser.IsDeleted)
                count++;
            }
            int oldCount = count;
            foreach (Models.User modelUser in model.Users) {
              // The fixed admin account must stay an admin and can never be deleted, whoever sends
              // it.
              if (modelUser.Id == GuidHelper.FixedAdminId) {
                if (!modelUser.IsAdmin || modelUser.IsDeleted)
                  return new OperationResult(OperationResultStatus.InvalidRequest, ResourceDecoder.GetText(-1621921995), time);
              }
              // A non-admin may only send their own record and may not make it an admin. One
              // foreign or elevated user rejects the whole batch.
              if (!loginCommonData.IsAdmin()) {
                if (modelUser.Id != loginCommonData.Id || modelUser.IsAdmin)
                  return new OperationResult(OperationResultStatus.InvalidRequest, ResourceDecoder.GetText(-1621921808), time);
              }
              // No one, admin included, may delete the account they are logged in with.
              if (modelUser.IsDeleted && modelUser.Id == loginCommonData.Id) {
                return new OperationResult(OperationResultStatus.InvalidRequest, ResourceDecoder.GetText(-1621921866), time);
              }
              User dataUser;
              // The live count changes only on a deleted/live transition. Restoring a deleted user
              // adds one, deleting a live one removes one, and an unchanged state leaves it as it
              // is.
              if (users.TryGetValue(modelUser.Id, out dataUser)) {
                if (dataUser.IsDeleted && !modelUser.IsDeleted)
                  count++;
                else if (!dataUser.IsDeleted && modelUser.IsDeleted)
                  count--;
              }
              else {
                if (!modelUser.IsDeleted)
                  count++;
                dataUser = new User();
                // New rows get the request time stamped on the incoming model before FillUserData
                // maps it onto the new entity.
                modelUser.RowInfo.Created = time;
                context.Users.Add(dataUser);
                users.Add(modelUser.Id, dataUser);
              }
              ModelMapper.FillUserData(dataUser, modelUser);
              ReviewHelpers.ApplyRowInfo(changeItems, dataUser);
            }
            int userCount = LicenseManager.GetInstance().GetUserCount();
            // Without an admin assignment, one more user than the licence count is allowed, unless
            // the limit is int.MaxValue, where adding one would overflow. For example, a limit of
            // 5 with no admin assignment allows 6.
            if (!HasAdminAssignment(context) && LicenseManager.GetInstance().GetUserCount() < int.MaxValue)
              userCount++;
            // Rejects only a batch that raises the live count past the limit. With 7 live users, a
            // limit of 5 and a batch that keeps 7, the save still passes, and a batch that lowers
            // the count always passes.
            if (count > oldCount && count > userCount)
              return new OperationResult(OperationResultStatus.UserLimitReached, time);
            if (userNameSelector == null)
              userNameSelector = new Converter<User, string>(GetLowerName);
            if (userNameFilter == null)
              userNameFilter = new Predicate<User>(IsLinkedOrDeleted);
            // First of three duplicate checks over all loaded and new users: lower-cased name with
            // IsLinkedOrDeleted as filter, principal Guid with IsUnlinkedOrDeleted, then
            // lower-cased full name with IsUserDeleted.
            User dataUserError = ReviewHelpers.FindFirstDuplicate(users.Values, userNameSelector, userNameFilter);
            if (dataUserError != null)
              return new OperationResult(OperationResultStatus.AlreadyExists, string.Format(ResourceDecoder.GetText(-1621921897), dataUserError.Name));
            if (userIdSelector == null)
              userIdSelector = new Converter<User, Guid>(GetPrincipalGuid);
            if (userIdFilter == null)
              userIdFilter = new Predicate<User>(IsUnlinkedOrDeleted);
            dataUserError = ReviewHelpers.FindFirstDuplicate(users.Values, userIdSelector, userIdFilter);
            if (dataUserError != null)
              return new OperationResult(OperationResultStatus.AlreadyExists, string.Format(ResourceDecoder.GetText(-1621923774), dataUserError.FullName));
            if (userFullNameSelector == null)
              userFullNameSelector = new Converter<User, string>(GetLowerFullName);
            if (userFullNameMatcher == null)
              userFullNameMatcher = new Predicate<User>(IsUserDeleted);
            dataUserError = ReviewHelpers.FindFirstDuplicate(users.Values, userFullNameSelector, userFullNameMatcher);
            if (dataUserError != null)
              return new OperationResult(OperationResultStatus.AlreadyExists, string.Format(ResourceDecoder.GetText(-1621923787), dataUserError.FullName));
          }
          //Projects
          if (model.Projects != null) {
            int oldProjectCount = 0;
            Dictionary<Guid, Project> projects = new Dictionary<Guid, Project>();
            // Loads every project, deleted ones included, for the same id matching and live-count
            // tracking used for users.
            foreach (Project dataProject in context.Projects) {
              projects.Add(dataProject.Id, dataProject);
              if (!dataProject.IsDeleted)
                oldProjectCount++;
            }
            int projectCount = oldProjectCount;
            foreach (ProjectInfo projectInfo in model.Projects) {
              if (projectInfo.Project != null) {
                // Non-admins need modify access to each project they send, checked against the
                // project id the client supplied.
                if (!loginCommonData.IsAdmin()) {
                  if (!Models.ProjectAccessHelper.CanModifyProject(loginCommonData.GetProjectAccess(projectInfo.Project.Id)))
                    return new OperationResult(OperationResultStatus.InvalidRequest, ResourceDecoder.GetText(-1621923613), time);
                }
                Guid projectId = projectInfo.Project.Id;
                Project dataProject;
                if (projects.TryGetValue(projectId, out dataProject)) {
                  if (dataProject.IsDeleted && !projectInfo.Project.IsDeleted)
                    projectCount++;
                  else if (!dataProject.IsDeleted && projectInfo.Project.IsDeleted)
                    projectCount--;
                }
                else {
                  if (!projectInfo.Project.IsDeleted)
                    projectCount++;
                  dataProject = new Project();
                  projectInfo.Project.RowInfo.Created = time;
                  context.Projects.Add(dataProject);
                  projects.Add(projectInfo.Project.Id, dataProject);
                }
                ModelMapper.FillProjectData(dataProject, projectInfo.Project);
                ReviewHelpers.ApplyRowInfo(changeItems, dataProject);

                #region Users
                if (projectInfo.Users != null) {
                  Dictionary<Guid, ProjectUser> projectUsersData = new Dictionary<Guid, ProjectUser>();
                  DbSet<ProjectUser> users = context.ProjectUsers;
                  {
                    // Only this project's members are loaded, keyed by the member row id rather
                    // than the user id.
                    var users1 = users.Where(u => u.ProjectId == projectInfo.Project.Id);
                    foreach (var user in users1) {
                      projectUsersData.Add(user.Id, user);
                    }
                  }

                  // Starts with every stored member marked for removal. Each id the client sends
                  // is taken off the list, so only members missing from the request remain.
                  List<Guid> removedProjectUsers = new List<Guid>(projectUsersData.Keys);

                  foreach (Models.ProjectUser projectUser in projectInfo.Users) {
                    bool removed = removedProjectUsers.Contains(projectUser.Id);
                    if (removed)
                      removedProjectUsers.Remove(projectUser.Id);
                    ProjectUser userData;
                    if (!projectUsersData.TryGetValue(projectUser.Id, out userData)) {
                      userData = new ProjectUser();
                      userData.Id = projectUser.Id;
                      projectUser.RowInfo.Created = time;
                      context.ProjectUsers.Add(userData);
                      projectUsersData.Add(projectUser.Id, userData);
                    }
                    ModelMapper.FillProjectUserData(userData, projectUser);
                    // Re-pointing the member at the mapped project entity ties rows that are new
                    // in this request to the project before it is saved.
                    userData.Project = dataProject;
                    ReviewHelpers.ApplyRowInfo(changeItems, userData);
                  }

                  // Dropping removed members from the dictionary keeps them out of the duplicate
                  // check below, so a member being removed cannot clash with its replacement.
                  foreach (Guid projectUserId in removedProjectUsers) {
                    projectUsersData.Remove(projectUserId);
                  }

                  //check for duplicates
                  if (projectUserKeySelector == null)
                    projectUserKeySelector = new Converter<ProjectUser, KeyValuePair<Guid, Guid>>(ToProjectUserPair);
                  if (projectUserFilter == null)
                    projectUserFilter = new Predicate<ProjectUser>(IsProjectUserDeleted);
                  // Looks for two kept members with the same project/user key pair, with
                  // IsProjectUserDeleted as filter. A hit rejects the whole request and names the
                  // project.
                  ProjectUser userDataError = ReviewHelpers.FindFirstDuplicate(projectUsersData.Values, projectUserKeySelector, projectUserFilter);
                  if (userDataError != null)
                    return new OperationResult(OperationResultStatus.AlreadyExists, string.Format(ResourceDecoder.GetText(-1621923676), projectInfo.Project.Name));
                  {
                    // Members the client left out are deleted outright from the database, unlike
                    // repositories, which are only flagged.
                    context.ProjectUsers.RemoveRange(from u in context.ProjectUsers where removedProjectUsers.Contains(u.Id) select u);
                  }
                }
                #endregion

                #region Repositories
                if (projectInfo.Repositories != null) {
                  Dictionary<Guid, Repository> repositoriesData = new Dictionary<Guid, Repository>();
                  {
                    var repositories1 = context.Repositories.Where(r => r.ProjectId == projectInfo.Project.Id);
                    foreach (var repository in repositories1) {
                      repositoriesData.Add(repository.Id, repository);
                    }
                  }

                  // Same remove-by-omission list as for members. List.Remove simply returns false
                  // for ids that were not stored yet.
                  List<Guid> removedRepositories = new List<Guid>(repositoriesData.Keys);
                  foreach (Models.Repository repository in projectInfo.Repositories) {
                    removedRepositories.Remove(repository.Id);
                    Repository repoData;
                    if (!repositoriesData.TryGetValue(repository.Id, out repoData)) {
                      repoData = new Repository();
                      repoData.Id = repository.Id;
                      repository.RowInfo.Created = time;
                      context.Repositories.Add(repoData);
                      repositoriesData.Add(repository.Id, repoData);
                    }
                    ModelMapper.FillRepositoryData(repoData, repository);
                    repoData.Project = dataProject;
                    ReviewHelpers.ApplyRowInfo(changeItems, repoData);
                  }
                  {
                    // Repositories left out of the request are soft-deleted by setting IsDeleted,
                    // so their rows stay in the database.
                    var items = context.Repositories.Where(r => removedRepositories.Contains(r.Id));
                    foreach (var item in items)
                      item.IsDeleted = true;
                  }
                }
                #endregion

              }
            }
            // Same grow-only rule as the user limit, against the licence project limit, with no
            // extra slot added.
            if (projectCount > oldProjectCount && projectCount > LicenseManager.GetInstance().GetProjectLimit())
              return new OperationResult(OperationResultStatus.ProjectLimitReached, time);

            if (projectNameSelector == null)
              projectNameSelector = new Converter<Project, string>(GetProjectName);
            if (projectFilter == null)
              projectFilter = new Predicate<Project>(IsProjectDeleted);
            // Project names must be unique among the rows the IsProjectDeleted filter lets
            // through. The name of the first clash is reported.
            Project dataProjectError = ReviewHelpers.FindFirstDuplicate(projects.Values, projectNameSelector, projectFilter);
            if (dataProjectError != null)
              return new OperationResult(OperationResultStatus.AlreadyExists, string.Format(ResourceDecoder.GetText(-1621923681), dataProjectError.Name));
          }
          //Save
          context.SaveChanges();
          committed = true;
          return new OperationResult(OperationResultStatus.Success, time);
        }
        finally {
          context.EndTransaction(committed);
        }
      }
      catch (Exception exception) {
        // Any exception, including one from SaveChanges, becomes an error result. By then the
        // finally block has already ended the transaction uncommitted.
        return ReviewHelpers.CreateErrorResult(context, ResourceDecoder.GetText(-1621923512), exception, time);
      }
    }
  }

  /// <summary>
  /// Sends the review.
  /// </summary>
  /// <param name="loginInfo">The login info.</param>
  /// <param name="info">The information.</param>
  public OperationResult SendReview(LoginInfo loginInfo, ref ReviewInfo info) {
    // The processor does the validation and saving inside its own transaction. The caller's info
    // is always replaced with the processor's view, even when the result is an error.
    var operation = new ReviewChangeProcessor(this, loginInfo, info);
    var result = operation.SaveReviewInTransaction();
    info = operation.GetReviewInfo();

    return result;
  }

  /// <summary>
  /// Sends the comments.
  /// </summary>
  /// <param name="loginInfo">The login info.</param>
  /// <param name="model">The model.</param>
  /// <param name="unsentReplyCount">Number of unsent replyes for each comment.</param>
  public OperationResult SendComments(LoginInfo loginInfo, CommentsData model, out Dictionary<Guid, int> unsentReplyCount) {
    // Saving and counting are done by the logger. The counts are read after SaveComments, so they
    // reflect the state left by this save.
    var operation = new ActivityLogger(this, loginInfo, model);
    var result = operation.SaveComments();
    unsentReplyCount = operation.GetProjectCommentCounts();
    return result;
  }

  /// <summary>
  /// On failure, result stays null and an error result is returned. On success, every licence the
  /// manager holds is included, expired ones flagged.
  /// </summary>
  public OperationResult GetLicenseInformation(LoginInfo loginInfo, out LicenseData[] result) {
    DateTime time = DateTimeHelper.Now;
    result = null;

    List<LicenseData> resultList = new List<LicenseData>();
    try {
      foreach (LicenseInfo license in LicenseManager.GetInstance().GetLicenses()) {
        // The signature is cleared before ToBytes, so the bytes sent to clients carry licence data
        // without the signature.
        license.Signature = null;
        resultList.Add(new LicenseData() { BinaryData = license.ToBytes(), IsExpired = license.IsExpired });
      }
    }
    catch (Exception exception) {
      return ReviewHelpers.CreateErrorResult(null, ResourceDecoder.GetText(-1621923500), exception, time);
    }

    result = resultList.ToArray();
    return new OperationResult(OperationResultStatus.Success, time);
  }

  public OperationResult SetPaidLicense(string license) {
    DateTime time = DateTimeHelper.Now;
    string errorMessage = string.Empty;
    // Starts as InvalidRequest, so a parse or verification failure and an expired licence both
    // report it with their own message.
    OperationResultStatus status = OperationResultStatus.InvalidRequest;
    try {
      LicenseInfo licenseInfo = LicenseInfo.Parse(license, GetType().Assembly);
      // A licence is installed only if it parses for this assembly, passes the manager's
      // verification and has not expired, in that order.
      if (licenseInfo == null || !LicenseManager.GetInstance().Verify(licenseInfo))
        errorMessage = ResourceDecoder.GetText(-1621923528);
      else if (licenseInfo.IsExpired)
        errorMessage = string.Format(ResourceDecoder.GetText(-1621923553), licenseInfo.EndDate.Date.ToString(ResourceDecoder.GetText(-1621923448), System.Globalization.CultureInfo.InvariantCulture));
      else {
        // Replaces the manager's paid licence for the whole service. The successful result carries
        // an empty message.
        LicenseManager.GetInstance().PaidLicense = licenseInfo;
        status = OperationResultStatus.Success;
      }
    }
    catch (Exception exception) {
      // Any exception during parsing, verifying or installing is reported as DatabaseError with
      // the exception's own message.
      status = OperationResultStatus.DatabaseError;
      errorMessage = exception.Message;
    }

    return new OperationResult(status, errorMessage, time);
  }
  #endregion
}
