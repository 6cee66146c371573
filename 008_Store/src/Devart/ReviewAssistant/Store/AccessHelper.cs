/*
 * Answers permission questions for the current user by combining the user's role in a project, the
 * global admin flag and the review's own fields. Every role-based check goes through the private
 * GetUserRole overloads. They resolve the project from Storage and require a current user, and
 * they return false with default outputs when either is missing or the user has no role there.
 * Otherwise ProjectAccessHelper applies the capability rule to the role. Adding and removing users
 * or projects depends on admin authentication alone. Project listings also honor the project
 * filter in ReviewAssistantOptions, so they return at most one project when a single project is
 * selected.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
    public static class AccessHelper
    {
        #region Projects

        /// <summary>
        /// Copies the lazy sequence into a new list right away, so later storage changes do not
        /// alter which projects the returned list holds.
        /// </summary>
        public static IList<Project> AllActiveProjects()
        {
            return new List<Project>(GetProjectsWithAccess(project => true));
        }

        /// <summary>
        /// A null predicate throws ArgumentNullException here, because copying into the list starts
        /// the iterator that performs the check.
        /// </summary>
        public static IList<Project> AllActiveProjects(Func<Project, Boolean> predicate)
        {
            return new List<Project>(GetProjectsWithAccess(predicate));
        }

        /// <summary>
        /// Returns on the first project yielded, so the rest are never tested; a null predicate
        /// still throws once the loop starts the iterator.
        /// </summary>
        public static Boolean AnyActiveProject(Func<Project, Boolean> predicate)
        {
            foreach (Project project in GetProjectsWithAccess(predicate))
                return true;
            return false;
        }

        /// <summary>
        /// True when the project exists in storage, a current user is set and storage returns a
        /// role for that project; any role counts, including Viewer.
        /// </summary>
        public static Boolean HasAccess(Guid projectId)
        {
            ProjectRole role;

            return GetUserRole(projectId, out role);
        }

        /// <summary>
        /// Iterator method: nothing here, not even the null check, runs until the caller starts
        /// enumerating. With FilterType All every stored project is tested; any other filter type
        /// limits the result to the one project whose id the filter holds.
        /// </summary>
        private static IEnumerable<Project> GetProjectsWithAccess(Func<Project, Boolean> predicate)
        {
            if (predicate == null)
                throw new ArgumentNullException("predicate");

            ProjectFilter projectFilter = ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter;

            if (projectFilter.FilterType == ProjectFilterType.All)
            {
                foreach (Project project in Storage.Instance.Projects.Items)
                    if (HasAccess(project.Id) && predicate(project))
                        yield return project;
            }
            else
            {
                // A filter id that is no longer in storage gives null, and the null check then
                // yields an empty sequence.
                Project project = Storage.Instance.Projects.GetItemById(projectFilter.ProjectId);
                if (project != null && HasAccess(project.Id) && predicate(project))
                    yield return project;
            }
        }

        #endregion

        #region Reviews

        /// <summary>
        /// Adding a review is allowed under exactly the same rule as modifying one.
        /// </summary>
        public static Boolean CanAddReview(Guid projectId)
        {
            return CanModifyReview(projectId);
        }

        public static Boolean CanModifyReview(Guid projectId)
        {
            ProjectRole role;
            // No project, no current user or no membership means false before ProjectAccessHelper
            // is consulted.
            if (!GetUserRole(projectId, out role))
                return false;

            return ProjectAccessHelper.CanModifyReviews(role);
        }

        /// <summary>
        /// Fills roles with every role the current user plays in the review, and sets
        /// reviewerStatus to the user's reviewer status or null when the user is not a reviewer.
        /// Example: a project owner who authored a review, is its assignee, and whose
        /// simple-workflow project has no moderator on it gets Owner, Moderator, Assignee, Creator
        /// in that order.
        /// </summary>
        public static void GetReviewRoles(Review review, out IList<ReviewRole> roles, out ReviewerStatus? reviewerStatus)
        {
            if (review == null)
                throw new ArgumentNullException("review");

            List<ReviewRole> roles_ = new List<ReviewRole>();
            // The caller gets the same list instance that roles_ goes on filling, so an early
            // return still hands out a valid, possibly empty list.
            roles = roles_;

            reviewerStatus = null;
            User user = Storage.Instance.CurrentUser;
            if (user == null)
                return;

            // The status is looked up before the role check, so a Viewer still receives
            // reviewerStatus even though no roles are added.
            foreach (Reviewer reviewer in review.Reviewers)
                if (reviewer.User != null && reviewer.User.Id == user.Id)
                {
                    reviewerStatus = reviewer.Status;
                    break;
                }

            // Reads the role straight from storage rather than through GetUserRole; a missing role
            // or Viewer ends here with an empty list.
            ProjectRole? projectRole = Storage.Instance.Projects.GetProjectUserRole(review.ProjectId);
            if (projectRole == null || projectRole == ProjectRole.Viewer)
                return;

            if (IsOwner(review.ProjectId))
                roles_.Add(ReviewRole.Owner);

            if (reviewerStatus != null)
                roles_.Add(ReviewRole.Reviewer);

            Guid? moderatorId = review.ModeratorId;
            Guid? assigneeId = user.Id;
            // Compares as nullable Guids, so a null ModeratorId equals only a null user id.
            if (moderatorId == assigneeId)
                roles_.Add(ReviewRole.Moderator);

            foreach (ReviewAssignee assignee in review.Assignees)
            {
                if (assignee.UserId == user.Id)
                {
                    // In a simple-workflow project with no moderator set, the assignee also counts
                    // as moderator; the break means only the first matching assignee entry is
                    // used.
                    if (review.ModeratorId == null && review.Project.SimpleWorkflow)
                        roles_.Add(ReviewRole.Moderator);

                    roles_.Add(ReviewRole.Assignee);
                    break;
                }
            }

            if (review.AuthorId == user.Id)
                roles_.Add(ReviewRole.Creator);
        }

        #endregion

        #region Comments

        public static Boolean CanAddComment(Guid projectId)
        {
            return CanModifyComment(projectId);
        }

        public static Boolean CanModifyComment(Guid projectId)
        {
            ProjectRole role;
            if (!GetUserRole(projectId, out role))
                return false;

            return ProjectAccessHelper.CanModifyComments(role);
        }

        #endregion

        #region Replies

        /// <summary>
        /// The comment's project decides, under the same rule used for adding and modifying
        /// comments; comment must not be null.
        /// </summary>
        public static Boolean CanAddReply(Comment comment)
        {
            return CanModifyComment(comment.ProjectId);
        }

        /// <summary>
        /// Same role lookup as the other checks, but uses ProjectAccessHelper's reply rule.
        /// </summary>
        public static Boolean CanModifyReply(Guid projectId)
        {
            ProjectRole role;
            if (!GetUserRole(projectId, out role))
                return false;

            return ProjectAccessHelper.CanModifyReplies(role);
        }

        public static Boolean CanRemoveReply(Reply reply)
        {
            if (reply == null)
                throw new ArgumentNullException("reply");

            // The project, and therefore the role, comes from the parent comment, so a reply
            // without one cannot be removed.
            Comment comment = reply.Comment;
            if (comment == null)
                return false;

            ProjectRole projectRole;
            Guid userId;
            if (!GetUserRole(comment.ProjectId, out projectRole, out userId))
                return false;

            // && binds tighter than ||. The any-reply permission alone is enough; otherwise the
            // own-reply permission is needed and the reply's AuthorId must equal the current
            // user's id.
            return ProjectAccessHelper.CanRemoveAnyReply(projectRole) ||
                ProjectAccessHelper.CanRemoveOwnReplies(projectRole) && reply.AuthorId == userId;
        }

        #endregion

        #region Users

        public static Boolean CanAddUser()
        {
            return Storage.Instance.IsAdminAuthenticated;
        }

        /// <summary>
        /// Admins may edit any user; everyone else may edit only the record carrying their own id.
        /// </summary>
        public static Boolean CanModifyUser(User user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            return Storage.Instance.IsAdminAuthenticated ||
                Storage.Instance.CurrentUser.Id == user.Id;
        }

        public static Boolean CanRemoveUser(User user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            return Storage.Instance.IsAdminAuthenticated;
        }

        #endregion

        #region Projects

        public static Boolean CanAddProject()
        {
            return Storage.Instance.IsAdminAuthenticated;
        }

        /// <summary>
        /// Admin authentication grants the right whatever the project role; otherwise the user's
        /// role in this project must allow modifying it.
        /// </summary>
        public static Boolean CanModifyProject(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            if (Storage.Instance.IsAdminAuthenticated)
                return true;

            ProjectRole role;
            Guid userId;
            if (!GetUserRole(project, out role, out userId))
                return false;

            return ProjectAccessHelper.CanModifyProject(role);
        }

        public static Boolean CanRemoveProject(Project project)
        {
            if (project == null)
                throw new ArgumentNullException("project");

            return Storage.Instance.IsAdminAuthenticated;
        }

        #endregion

        #region Other

        /// <summary>
        /// Goes through GetUserRole, so it is false for an unknown project or when there is no
        /// current user.
        /// </summary>
        public static Boolean IsOwner(Guid projectId)
        {
            ProjectRole role;
            return GetUserRole(projectId, out role) && role == ProjectRole.Owner;
        }

        /// <summary>
        /// Both id-based overloads look the project up (null if unknown) and delegate to the
        /// Project overload; this one discards the user id.
        /// </summary>
        private static Boolean GetUserRole(Guid projectId, out ProjectRole role)
        {
            Guid userId;
            return GetUserRole(Storage.Instance.Projects.GetItemById(projectId), out role, out userId);
        }

        private static Boolean GetUserRole(Guid projectId, out ProjectRole role, out Guid userId)
        {
            return GetUserRole(Storage.Instance.Projects.GetItemById(projectId), out role, out userId);
        }

        /// <summary>
        /// Succeeds only with a non-null project, a current user and a non-null role from storage;
        /// userId is then the current user's id.
        /// </summary>
        private static Boolean GetUserRole(Project project, out ProjectRole role, out Guid userId)
        {
            if (project != null && Storage.Instance.CurrentUser != null)
            {
                ProjectRole? projectRole = Storage.Instance.Projects.GetProjectUserRole(project.Id);
                if (projectRole != null)
                {
                    role = projectRole.Value;
                    userId = Storage.Instance.CurrentUser.Id;
                    return true;
                }
            }

            // Out parameters need a value on every path, so callers must check the return value
            // before trusting role or userId.
            role = default(ProjectRole);
            userId = default(Guid);
            return false;
        }

        #endregion
    }
}
