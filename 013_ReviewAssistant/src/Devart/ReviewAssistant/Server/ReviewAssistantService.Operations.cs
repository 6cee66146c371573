/*
 * Implements the hierarchy, review, comment, license, domain, report, revision and password
 * operations of the review service. SendHierarchy is the largest. It opens a data context and a
 * transaction and checks the login. It then merges incoming users and projects, with their members
 * and repositories, into the stored entities, and checks permissions, license limits and
 * uniqueness before a single SaveChanges. SendReview and SendComments hand their work to sender
 * objects, and GetReport hands its work to Reporter. Several methods turn exceptions into an
 * OperationResult through ServiceUtils.HandleError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Principal = Devart.ReviewAssistant.Server.UserLogin;

namespace Devart.ReviewAssistant.Server
{
    sealed partial class ReviewAssistantService : IReviewAssistantHelp, IReviewAssistantService
    {
        /// <summary>
        /// Merges a client-sent snapshot of users and projects into the database in one
        /// transaction. A null Users or Projects array leaves that part untouched, and the first
        /// failing check returns an error without saving.
        /// </summary>
        public OperationResult SendHierarchy(LoginInfo loginInfo, HierarchyData data)
        {
            // One timestamp is taken up front and reused for the login check, every Created stamp
            // and every result, so all rows written by this call share the same time.
            DateTime now = DateTimeHelper.Now;
            var dataContext = ReviewAssistantContext.Create();
            // Only the catch block sets this; every successful or validation path returns from
            // inside the try.
            OperationResult dataContextResult;
            try
            {
                // Stays false on every early return, so EndTransaction in the finally is told the
                // work did not complete; it becomes true only after SaveChanges succeeds.
                bool completed = false;
                dataContext.BeginTransaction();
                try
                {
                    Principal principal;
                    // Resolves the caller into principal, whose IsAdmin flag and project roles
                    // drive every permission check below.
                    OperationResult loginResult = CheckLogin(dataContext, loginInfo, now, out principal);
                    if (loginResult.IsError)
                        return loginResult;
                    // This server info is passed to ResolveAndSetRowInfo for each entity after it
                    // has been mapped.
                    var import = ServiceUtils.GetServerInfo(dataContext, now);
                    // The cache is emptied before any validation, so it is cleared even when this
                    // call later returns an error; the clear happens under a lock on the cache
                    // object itself.
                    lock (fLicenseCache)
                    {
                        fLicenseCache.Clear();
                    }
                    if (data.Users != null)
                    {
                        // Every stored user, deleted or not, is indexed by Id so that incoming
                        // records update existing rows instead of adding new ones.
                        Dictionary<Guid, User> users = new Dictionary<Guid, User>();
                        // Counts every non-deleted user, not only administrators; this live count
                        // is what gets compared with the licensed user count.
                        int adminsCount = 0;
                        foreach (User user in dataContext.Users)
                        {
                            users.Add(user.Id, user);
                            if (!user.IsDeleted)
                                adminsCount++;
                        }
                        int initialAdminsCount = adminsCount;
                        foreach (var userData in data.Users)
                        {
                            // The fixed admin account may be sent, but it must stay an undeleted
                            // admin.
                            if (userData.Id == GuidHelper.FixedAdminId)
                            {
                                if (!userData.IsAdmin || userData.IsDeleted)
                                    return new OperationResult(OperationResultStatus.ServerError, "Failed to validate operation. User with fixed Id is not admin.", now);
                            }
                            // A non-admin may only send their own record and may not mark it
                            // admin; a single foreign or elevated record rejects the whole batch.
                            if (!principal.IsAdmin && (userData.Id != principal.UserId || userData.IsAdmin))
                                return new OperationResult(OperationResultStatus.ServerError, "Failed to validate operation. User can't change other users.", now);
                            if (userData.IsDeleted && userData.Id == principal.UserId)
                                return new OperationResult(OperationResultStatus.ServerError, "Failed to validate operation. User can't delete self.", now);
                            User user;
                            // Keeps the live count in step: restoring a deleted user adds one,
                            // deleting a live user subtracts one, and an unchanged state leaves it
                            // alone. Example: with 4 live users, a request that restores one and
                            // deletes another still ends at 4.
                            if (users.TryGetValue(userData.Id, out user))
                            {
                                if (user.IsDeleted && !userData.IsDeleted)
                                    adminsCount++;
                                else if (!user.IsDeleted && userData.IsDeleted)
                                    adminsCount--;
                            }
                            else
                            {
                                if (!userData.IsDeleted)
                                    adminsCount++;
                                // For a new row, the Created stamp is set on the incoming record
                                // before MapUser copies the data onto the entity. A repeated Id
                                // later in the same request finds this entity in the dictionary
                                // and updates it.
                                user = new User();
                                userData.RowInfo.Created = now;
                                dataContext.Users.Add(user);
                                users.Add(userData.Id, user);
                            }
                            DataMapper.MapUser(user, userData);
                            ServiceUtils.ResolveAndSetRowInfo(import, user);
                        }
                        // The licensed count is raised by one when
                        // HasOrHistoricalAdminInTheProject returns false; the MaxValue check keeps
                        // the addition from overflowing. Example: UserCount 5 with no such admin
                        // allows 6.
                        int allowedUsersCount = LicenseHelper.LicenseInfo.UserCount + (!HasOrHistoricalAdminInTheProject(dataContext) && LicenseHelper.LicenseInfo.UserCount < Int32.MaxValue ? 1 : 0);
                        // Only requests that grow the live count are blocked, so an installation
                        // already over the limit can still edit or delete users. Example: 8 live
                        // users, an allowance of 6, and a request deleting one leaves 7, which is
                        // not above 8 and passes.
                        if (adminsCount > initialAdminsCount && adminsCount > allowedUsersCount)
                            return new OperationResult(OperationResultStatus.UsersLimitExceededOnAdd, now);
                        {
                            // Each of these blocks runs FindDuplicate over all known users with a
                            // key selector and a predicate; any non-null result aborts with
                            // ConstraintViolated and nothing is saved.
                            User badUser = ServiceUtils.FindDuplicate(users.Values, x => x.Name, x => x.IsDeleted);
                            if (badUser != null)
                                return new OperationResult(OperationResultStatus.ConstraintViolated, String.Format("Users with empty name or with name that exceeds {0} characters are restricted.", badUser.Name));
                        }

                        {
                            User badUser = ServiceUtils.FindDuplicate(users.Values, x => x.PrincipalGuid.GetValueOrDefault(), x => !x.PrincipalGuid.HasValue || x.IsDeleted);
                            if (badUser != null)
                                return new OperationResult(OperationResultStatus.ConstraintViolated, String.Format("Only users registered through IM can have AD accounts. User \"{0}\" can't have AD account.", badUser.FullName));
                        }

                        {
                            User badUser = ServiceUtils.FindDuplicate(users.Values, x => x.Name, x => String.IsNullOrEmpty(x.Name) || x.IsDeleted);
                            if (badUser != null)
                                return new OperationResult(OperationResultStatus.ConstraintViolated, String.Format("Users with AD accounts with name that is too long are restricted. User \"{0}\" has too long AD account name.", badUser.FullName));
                        }
                    }
                    if (data.Projects != null)
                    {
                        ProjectInfo[] infoProjects = data.Projects;
                        // Projects use the same live-count scheme as users, but the check below
                        // compares against ProjectCount with no extra slot.
                        int projectsCount = 0;
                        Dictionary<Guid, Project> projects = new Dictionary<Guid, Project>();
                        foreach (Project dataProject in dataContext.Projects)
                        {
                            projects.Add(dataProject.Id, dataProject);
                            if (!dataProject.IsDeleted)
                                projectsCount++;
                        }
                        int initialProjectsCount = projectsCount;
                        foreach (ProjectInfo projectInfo in infoProjects)
                        {
                            // Entries with a null Project are skipped entirely, along with their
                            // Users and Repositories.
                            if (projectInfo.Project != null)
                            {
                                // A non-admin needs a role that CanModifyProject accepts for every
                                // project they send; one failing project rejects the request.
                                if (!principal.IsAdmin && !Devart.ReviewAssistant.Models.ProjectAccessHelper.CanModifyProject(principal.GetUserProjectRole(projectInfo.Project.Id)))
                                    return new OperationResult(OperationResultStatus.ServerError, "Failed to validate operation. User has no rights over the specified project(s).", now);
                                Guid projectGuid = projectInfo.Project.Id;
                                Project project;
                                if (projects.TryGetValue(projectGuid, out project))
                                {
                                    if (project.IsDeleted && !projectInfo.Project.IsDeleted)
                                        projectsCount++;
                                    else if (!project.IsDeleted && projectInfo.Project.IsDeleted)
                                        projectsCount--;
                                }
                                else
                                {
                                    if (!projectInfo.Project.IsDeleted)
                                        projectsCount++;
                                    project = new Project();
                                    projectInfo.Project.RowInfo.Created = now;
                                    dataContext.Projects.Add(project);
                                    projects.Add(projectInfo.Project.Id, project);
                                }
                                DataMapper.MapProject(project, projectInfo.Project);
                                ServiceUtils.ResolveAndSetRowInfo(import, project);
                                // A null Users array leaves the project's members unchanged. When
                                // present, it is treated as the complete member list, so stored
                                // members that are not listed are removed.
                                if (projectInfo.Users != null)
                                {
                                    List<Guid> projectUsersForDeleteGuids;
                                    Dictionary<Guid, ProjectUser> projectUsers = new Dictionary<Guid, ProjectUser>();
                                    foreach (ProjectUser projectUser in dataContext.ProjectUsers.Where(x => x.ProjectId == projectInfo.Project.Id))
                                    {
                                        projectUsers.Add(projectUser.Id, projectUser);
                                    }
                                    // Starts with every stored member Id of this project; each Id
                                    // seen in the request is struck off, leaving only the ones to
                                    // delete.
                                    projectUsersForDeleteGuids = new List<Guid>(projectUsers.Keys);
                                    foreach (var resultProjectUser in projectInfo.Users)
                                    {
                                        if (projectUsersForDeleteGuids.Contains(resultProjectUser.Id))
                                            projectUsersForDeleteGuids.Remove(resultProjectUser.Id);
                                        ProjectUser projectUser;
                                        if (!projectUsers.TryGetValue(resultProjectUser.Id, out projectUser))
                                        {
                                            // The Id is copied from the request, so later requests
                                            // match this row by the same key.
                                            projectUser = new ProjectUser();
                                            projectUser.Id = resultProjectUser.Id;
                                            resultProjectUser.RowInfo.Created = now;
                                            dataContext.ProjectUsers.Add(projectUser);
                                            projectUsers.Add(resultProjectUser.Id, projectUser);
                                        }
                                        DataMapper.MapProjectUser(projectUser, resultProjectUser);
                                        projectUser.Project = project;
                                        ServiceUtils.ResolveAndSetRowInfo(import, projectUser);
                                    }
                                    // Members being deleted are dropped from the dictionary first,
                                    // so they take no part in the duplicate check below.
                                    foreach (Guid projectUserDeleteGuid in projectUsersForDeleteGuids)
                                    {
                                        projectUsers.Remove(projectUserDeleteGuid);
                                    }
                                    // The key is the pair of ProjectId and UserId, and deleted
                                    // members are passed through the predicate.
                                    ProjectUser badUser = ServiceUtils.FindDuplicate(projectUsers.Values, x => new KeyValuePair<Guid, Guid>(x.ProjectId, x.UserId), x => x.IsDeleted);
                                    if (badUser != null)
                                    {
                                        return new OperationResult(OperationResultStatus.ConstraintViolated, String.Format("Project \"{0}\" contains user with no rights.", projectInfo.Project.Name));
                                    }
                                    // Unlisted members are removed outright, unlike repositories
                                    // below, which are only flagged deleted.
                                    dataContext.ProjectUsers.RemoveRange(dataContext.ProjectUsers.Where(x => projectUsersForDeleteGuids.Contains(x.Id)));
                                }
                                // Repositories use the same reconciliation as members, keyed by
                                // repository Id; a null Repositories array leaves them untouched.
                                if (projectInfo.Repositories != null)
                                {
                                    List<Guid> repositoriesForDeleteGuids;
                                    Dictionary<Guid, Repository> modelRepositories = new Dictionary<Guid, Repository>();
                                    foreach (Repository dataRepository in dataContext.Repositories.Where(x => x.ProjectId == projectInfo.Project.Id))
                                    {
                                        modelRepositories.Add(dataRepository.Id, dataRepository);
                                    }
                                    repositoriesForDeleteGuids = new List<Guid>(modelRepositories.Keys);
                                    foreach (var infoRepository in projectInfo.Repositories)
                                    {
                                        // List.Remove simply returns false for a new repository
                                        // Id, so no Contains check is needed here.
                                        repositoriesForDeleteGuids.Remove(infoRepository.Id);
                                        Repository repository;
                                        if (!modelRepositories.TryGetValue(infoRepository.Id, out repository))
                                        {
                                            repository = new Repository();
                                            repository.Id = infoRepository.Id;
                                            infoRepository.RowInfo.Created = now;
                                            dataContext.Repositories.Add(repository);
                                            modelRepositories.Add(infoRepository.Id, repository);
                                        }

                                        DataMapper.MapRepository(repository, infoRepository);
                                        repository.Project = project;
                                        ServiceUtils.ResolveAndSetRowInfo(import, repository);
                                    }
                                    // Repositories missing from the request are soft-deleted by
                                    // setting IsDeleted, so their rows stay in the database.
                                    foreach (Repository dataContextRepository in dataContext.Repositories.Where(x => repositoriesForDeleteGuids.Contains(x.Id)))
                                    {
                                        dataContextRepository.IsDeleted = true;
                                    }
                                }
                            }
                        }
                        // As with users, a request is rejected only when it grows the count past
                        // both the previous count and ProjectCount.
                        if (projectsCount > initialProjectsCount && projectsCount > LicenseHelper.LicenseInfo.ProjectCount)
                            return new OperationResult(OperationResultStatus.ProjectsLimitExceeded, now);
                        {
                            Project badProject = ServiceUtils.FindDuplicate(projects.Values, x => x.Name, x => x.IsDeleted);
                            if (badProject != null)
                                return new OperationResult(OperationResultStatus.ConstraintViolated, String.Format("Project \"{0}\" does not specify user role. Any project must have at least project manager", badProject.Name));
                        }
                    }
                    // Reached only after every check passes; all users, projects, members and
                    // repositories are written in this one call.
                    dataContext.SaveChanges();
                    completed = true;
                    return new OperationResult(OperationResultStatus.Ok, now);
                }
                finally
                {
                    // Runs before the outer catch, so the transaction is closed with completed
                    // false before HandleError sees the exception.
                    dataContext.EndTransaction(completed);
                }

            }
            catch (Exception ex)
            {
                // HandleError turns the exception into the result returned below; the context is
                // disposed afterwards in the outer finally.
                dataContextResult = ServiceUtils.HandleError(dataContext, "Hierarchy update failed", ex, now);
            }
            finally
            {
                dataContext.Dispose();
            }
            return dataContextResult;
        }

        /// <summary>
        /// The review is replaced with the sender's ResultReview whatever the result status, so the
        /// caller gets the copy the sender produced.
        /// </summary>
        public OperationResult SendReview(LoginInfo loginInfo, ref ReviewInfo review)
        {
            var sender = new ReviewSender(this, loginInfo, review);
            OperationResult result = sender.SendReview();
            review = sender.ResultReview;
            return result;
        }

        /// <summary>
        /// CommentSender does the work; its ResultPosition map, keyed by review Id, goes back
        /// through the out parameter whatever the status.
        /// </summary>
        public OperationResult SendComments(LoginInfo loginInfo, CommentsData commentsInfo, out Dictionary<Guid, int> positionDeltaByReviewId)
        {
            var sender = new CommentSender(this, loginInfo, commentsInfo);
            OperationResult result = sender.SendReview();
            positionDeltaByReviewId = sender.ResultPosition;
            return result;
        }

        public OperationResult GetLicenseInformation(LoginInfo loginInfo, out LicenseData[] licenses)
        {
            DateTime now = DateTimeHelper.Now;
            // Stays null if any license fails to serialize, and the partial list is then
            // discarded.
            licenses = null;
            List<LicenseData> list = new List<LicenseData>();
            try
            {
                foreach (LicenseInfo license in LicenseHelper.LicenseInfo.Licenses)
                {
                    // Signature is set to null before ToBytes, so the serialized bytes carry no
                    // signature.
                    license.Signature = null;
                    list.Add(new LicenseData()
                        {
                            BinaryData = license.ToBytes(),
                            IsExpired = license.IsExpired
                        });
                }
            }
            catch (Exception ex)
            {
                return ServiceUtils.HandleError(null, "Unable to receive Licenses", ex, now);
            }
            licenses = list.ToArray();
            return new OperationResult(OperationResultStatus.Ok, now);
        }

        /// <summary>
        /// On success errorMessage stays empty; every failure keeps ServerError and sets a message.
        /// </summary>
        public OperationResult SetPaidLicense(string serializedLicense)
        {
            DateTime now = DateTimeHelper.Now;
            string errorMessage = String.Empty;
            OperationResultStatus status = OperationResultStatus.ServerError;
            try
            {
                LicenseInfo license = LicenseInfo.Parse(serializedLicense, typeof(ReviewAssistantService).Assembly);
                // A null parse result or a failed Verify is reported as a format problem before
                // expiry is checked. The expiry message formats the end date with the invariant
                // culture's short date pattern, month/day/year.
                if (license == null || !LicenseHelper.LicenseInfo.Verify(license))
                    errorMessage = "Failed to set license. License format is incorrect.";
                else if (license.IsExpired)
                    errorMessage = string.Format("Failed to set license. License is expired. End date: {0}.", license.EndDate.Date.ToString("d", CultureInfo.InvariantCulture));
                else
                {
                    // Only a parsed, verified and unexpired license replaces PaidLicense.
                    LicenseHelper.LicenseInfo.PaidLicense = license;
                    status = OperationResultStatus.Ok;
                }
            }
            catch (Exception ex)
            {
                status = OperationResultStatus.ServerError;
                // The exception's message goes back to the caller as the error text.
                errorMessage = ex.Message;
            }
            return new OperationResult(status, errorMessage, now);
        }

        /// <summary>
        /// Returns the names of DomainLookup.AllUnits in the order they are enumerated; an empty
        /// source gives an empty list.
        /// </summary>
        public IList<string> GetAvailableDomains(LoginInfo loginInfo)
        {
            System.Collections.Generic.List<string> domains = new System.Collections.Generic.List<string>();
            foreach (DomainDirectoryUnit unit in DomainLookup.AllUnits)
            {
                domains.Add(unit.Name);
            }
            return domains;
        }

        /// <summary>
        /// Reporter fills report on success. On an exception, report is set to null and HandleError
        /// is given no data context.
        /// </summary>
        public OperationResult GetReport(LoginInfo loginInfo, ReportParameters parameters, out ReportData report)
        {
            DateTime now = DateTimeHelper.Now;
            try
            {
                return Reporter.MakeReport(this, loginInfo, parameters, out report);
            }
            catch (Exception ex)
            {
                report = null;
                return ServiceUtils.HandleError(null, "Couldn't create report", ex, now);
            }
        }

        public OperationResult GetRevisionsInformation(Guid reviewId, string[] revisionCodes, DateTime? requestTime, out Dictionary<string, RevisionInfo> revisionsInfoByCode)
        #region Code
        {
            // Passed to HandleError as the method name, together with an empty message.
            const string method = "GetReviewChanges";
            revisionsInfoByCode = null;
            var dataContext = ReviewAssistantContext.Create();
            DateTime now = DateTimeHelper.Now;
            try
            {
                // The context is only read here, and the finally disposes it on both paths.
                revisionsInfoByCode = ServiceUtils.GetRevisionsInfo(reviewId, revisionCodes, requestTime, dataContext);
                return OperationResult.Ok;
            }
            catch (Exception ex)
            {
                return ServiceUtils.HandleError(dataContext, "", ex, now, method);
            }
            finally
            {
                dataContext.Dispose();
            }
        }
        #endregion

        /// <summary>
        /// Sets a password only for an account that currently has none.
        /// </summary>
        public OperationResult SetNewPassword(string userName, string newPassword)
        {
            using (var dataContext = ReviewAssistantContext.Create())
            {
                DateTime now = DateTimeHelper.Now;
                
                string methodName = "SetNewPasswordObj";

                bool completed = false;
                dataContext.BeginTransaction();
                try
                {
                    // Only live users without a PrincipalGuid are loaded. AsEnumerable makes the
                    // case-insensitive name match and DecodePassword run in memory on each loaded
                    // row. Example: "Admin" matches a stored "admin" only if its decoded password
                    // is null or empty.
                    User user = (from u in dataContext.Users
                                 where !u.IsDeleted && !u.PrincipalGuid.HasValue
                                 select u).AsEnumerable().FirstOrDefault(u => String.Equals(userName, u.Name, StringComparison.InvariantCultureIgnoreCase)
                                   && string.IsNullOrEmpty(PasswordEncodeHelper.DecodePassword(u.Password)));
                    // A wrong name, a user with a PrincipalGuid and an existing password all give
                    // the same InvalidLogin result.
                    if (user == null)
                    {
                        return new OperationResult(OperationResultStatus.InvalidLogin, "Failed to validate operation. User with such name and password does not exist.", now);
                    }
                    user.Password = newPassword;
                    // methodName switches before SaveChanges, so HandleError reports whether the
                    // lookup or the save failed.
                    methodName = "SaveNewPassword";
                    dataContext.SaveChanges();
                    completed = true;
                    return new OperationResult(OperationResultStatus.Ok, now);
                }
                catch (Exception ex)
                {
                    // The catch runs before the finally, so HandleError sees the transaction still
                    // open; EndTransaction then gets false.
                    return ServiceUtils.HandleError(dataContext, "Changing password failed", ex, now, methodName);
                }
                finally
                {
                    dataContext.EndTransaction(completed);
                }
            }
        }
    }
}
