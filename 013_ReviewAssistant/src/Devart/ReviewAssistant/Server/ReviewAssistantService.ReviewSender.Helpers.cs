/*
 * Contains helpers for two nested worker classes of the review service. The ReviewSender helpers
 * work out who is notified about a review event. They also compare a stored review state with an
 * incoming one to build a ReviewOperationResult of change flags, delete editions from a given
 * number onward, and turn failed results into exceptions. Two small read-only records describe a
 * user's role flags. ReviewsReciever.SearchReviews stores the filter and database context in
 * fields, then collects reviews from accessible projects. Static helpers map repositories and
 * order reviews with the most recently modified first.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using Review = Devart.ReviewAssistant.Data.Review;
using Reviewer = Devart.ReviewAssistant.Models.Reviewer;
using ReviewAssignee = Devart.ReviewAssistant.Models.ReviewAssignee;
using Watcher = Devart.ReviewAssistant.Models.Watcher;
using Project = Devart.ReviewAssistant.Models.Project;
using ReviewRole = Devart.ReviewAssistant.Models.ReviewRole;
using ReviewRepository = Devart.ReviewAssistant.Data.ReviewRepository;
using ReviewEdition = Devart.ReviewAssistant.Data.ReviewEdition;
using FileItem = Devart.ReviewAssistant.Data.FileItem;
using CurrentUser = Devart.ReviewAssistant.Server.UserLogin;

namespace Devart.ReviewAssistant.Server
{
    internal sealed partial class ReviewAssistantService : IReviewAssistantService, IReviewAssistantHelp
    {
        #region Private Classes

        private sealed partial class ReviewSender : HistoryActionHandler
        {
            #region Private methods

            /// <summary>
            /// Adds recipients to the notification log. New reviews go to project members who want
            /// all new-review events, and other events go to members who want all events on
            /// existing reviews. The moderator and the assignees, reviewers and watchers of both
            /// the incoming newReviewInfo and the sender's reviewInfo field are then added, so
            /// someone removed from a review is still told. The same user id may be passed to
            /// AddMemberForId more than once.
            /// </summary>
            private void FillEventMailItems(Review currentReview, ReviewInfo newReviewInfo, NotificationLog notificationLog, NotificationEventType eventType)
            {
                if (eventType == NotificationEventType.ReviewAdded)
                {
                    notificationLog.AddProjectMembersWithPredicate(eventType, currentReview.ProjectId, user => user.NotificationPreferences.NotifyNewReviews == NotificationLevel.AllEvents);
                    // Members who want only events they are involved in also get a new review when
                    // the current user is its author and the reviewInfo field lists no reviewers.
                    if (userInfo != null && userInfo.IsAuthor && reviewInfo.Reviewers.Length == 0)
                        notificationLog.AddProjectMembersWithPredicate(eventType, currentReview.ProjectId, user => user.NotificationPreferences.NotifyNewReviews == NotificationLevel.OnlyUserIsInvolved);
                }
                else
                {
                    notificationLog.AddProjectMembersWithPredicate(eventType, currentReview.ProjectId, user => user.NotificationPreferences.NotifyOldReviews == NotificationLevel.AllEvents);
                }
                if (currentReview.ModeratorId != null)
                    notificationLog.AddMemberForId(currentReview.ModeratorId.Value, eventType);
                // newReviewInfo may be null, and then only the moderator and the participants from
                // the reviewInfo field are added.
                if (newReviewInfo != null)
                {
                    if (newReviewInfo.Assignees != null)
                        foreach (ReviewAssignee assignee in newReviewInfo.Assignees)
                            notificationLog.AddMemberForId(assignee.UserId, eventType);
                    if (newReviewInfo.Reviewers != null)
                        foreach (Reviewer reviwer in newReviewInfo.Reviewers)
                            notificationLog.AddMemberForId(reviwer.UserId, eventType);
                    if (newReviewInfo.Watchers != null)
                        foreach (Watcher watcher in newReviewInfo.Watchers)
                            notificationLog.AddMemberForId(watcher.UserId, eventType);
                }
                if (reviewInfo.Assignees != null)
                    foreach (ReviewAssignee assignee in reviewInfo.Assignees)
                        notificationLog.AddMemberForId(assignee.UserId, eventType);
                if (reviewInfo.Reviewers != null)
                    foreach (Reviewer reviwer in reviewInfo.Reviewers)
                        notificationLog.AddMemberForId(reviwer.UserId, eventType);
                if (reviewInfo.Watchers != null)
                    foreach (Watcher watcher in reviewInfo.Watchers)
                        notificationLog.AddMemberForId(watcher.UserId, eventType);
            }

            /// <summary>
            /// Watchers and the author do not count here. Assignees and Reviewers are not
            /// null-checked, so both must be set on previousReviewInfo.
            /// </summary>
            private bool IsModeratorOrReviewerOrAssignee(ReviewInfo previousReviewInfo, CurrentUser user)
            {
                return previousReviewInfo.Review.ModeratorId == user.UserId ||
                       previousReviewInfo.Assignees.Any(assignee => assignee.UserId == user.UserId) ||
                       previousReviewInfo.Reviewers.Any(reviewer => reviewer.UserId == user.UserId);
            }

            /// <summary>
            /// Removes every edition of the repository whose EditionNo is at or above
            /// fromEditionNo, along with its file items. For example, with editions 1 to 4 and
            /// fromEditionNo 3, editions 3 and 4 and their files go, and 1 and 2 stay.
            /// </summary>
            private void AddEmptyReviewEdition(ReviewRepository reviewRepository, int fromEditionNo)
            {
                List<ReviewEdition> reviewEditions = new List<ReviewEdition>();
                List<FileItem> fileItems = new List<FileItem>();
                foreach (ReviewEdition reviewEdition in reviewRepository.Editions)
                {
                    if (reviewEdition.EditionNo >= fromEditionNo)
                    {
                        reviewEditions.Add(reviewEdition);
                        foreach (FileItem fileItem in reviewEdition.FileItems)
                        {
                            fileItems.Add(fileItem);
                        }
                    }
                }
                // File items are removed and saved before their editions, so no saved file item
                // row is left belonging to a deleted edition.
                ReviewAssistantContext entity = _Project.GetEntityConnection();
                entity.FileItems.RemoveRange(fileItems);
                entity.SaveChanges();
                entity.ReviewEditions.RemoveRange(reviewEditions);
                entity.SaveChanges();
            }

            /// <summary>
            /// Compares the previous state (reviewInfo, which shadows the field of the same name)
            /// with the new state and returns the event type plus change flags. A null reviewInfo
            /// or a null Review inside it means the review is new.
            /// </summary>
            private ReviewOperationResult GetOperationResultFromRevisions(ReviewInfo reviewInfo, ReviewInfo newReviewInfo)
            {
                if (newReviewInfo == null)
                    throw new ArgumentNullException("newReviewInfo");
                Devart.ReviewAssistant.Models.Review review = newReviewInfo.Review;
                if (review == null)
                    throw new ArgumentException("newReviewInfo");
                ReviewOperationResult result = new ReviewOperationResult();
                Devart.ReviewAssistant.Models.Review previousReview = reviewInfo != null ? reviewInfo.Review : null;
                ReviewStatus? previousReviewStatus;
                // A new review has no previous status, so the status comparison below always sees
                // a difference.
                if (reviewInfo == null || reviewInfo.Review == null)
                {
                    result.AddNewOperation(NotificationEventType.ReviewAdded);
                    previousReviewStatus = null;
                }
                else
                {
                    // A deleted review returns only ReviewRemoved, with none of the other flags
                    // computed.
                    if (review.IsDeleted)
                    {
                        result.AddNewOperation(NotificationEventType.ReviewRemoved);
                        return result;
                    }
                    result.AddNewOperation(NotificationEventType.ReviewUpdated);
                    previousReviewStatus = previousReview.Status;
                }
                ReviewStatus currentReviewStatus = review.Status;
                // Accepted to Pending sets IsReopen, while Pending to Pending does not. A new
                // review created as Pending also sets it, because the previous status is null.
                if ((currentReviewStatus != previousReviewStatus) && currentReviewStatus == ReviewStatus.Pending)
                    result.IsReopen = true;
                if (previousReview != null)
                {
                    if (reviewInfo != null && reviewInfo.Assignees != null && newReviewInfo.Assignees != null)
                    {
                        List<ReviewAssignee> previousAssignees = reviewInfo.Assignees.ToList();
                        List<ReviewAssignee> newAssignees = newReviewInfo.Assignees.ToList();
                        // Assignees are compared as sets of user ids, so order and repeats are
                        // ignored. {A, B} against {B, A} is no change.
                        if (!new HashSet<Guid>(previousAssignees.ConvertAll(assignee => assignee.UserId)).SetEquals(new HashSet<Guid>(newAssignees.ConvertAll(assignee => assignee.UserId))))
                            result.IsAssigneesChanged = true;
                    }
                    Guid? previousModeratorId = previousReview.ModeratorId;
                    Guid? moderatorId = review.ModeratorId;
                    // Only a change to a non-null moderator is flagged, so clearing the moderator
                    // sets nothing.
                    if (previousModeratorId != moderatorId && review.ModeratorId != null)
                        result.IsModeratorChanged = true;
                }

                // Builds a diff of reviewers. Matched ids are removed from previousReviewersDict,
                // so what remains there was dropped and currentReviewersDict holds newcomers. For
                // example, previous {A: Accepted, B: Pending} and new {A: Pending, C: Pending} set
                // IsWaitingForDiscussion and IsReviewerStatusChanged for A. B is left as removed
                // and C as added, which sets IsReviewersChanged.
                if (newReviewInfo.Reviewers != null)
                {
                    Dictionary<Guid, ReviewerStatus> previousReviewersDict = new Dictionary<Guid, ReviewerStatus>();
                    Dictionary<Guid, ReviewerStatus> currentReviewersDict = new Dictionary<Guid, ReviewerStatus>();
                    // Dictionary.Add throws on a repeated UserId, so each reviewer must appear
                    // once in the previous list.
                    if (reviewInfo != null && reviewInfo.Reviewers != null)
                        foreach (Reviewer reviewer in reviewInfo.Reviewers)
                            previousReviewersDict.Add(reviewer.UserId, reviewer.Status);
                    if (newReviewInfo.Reviewers != null)
                        foreach (Reviewer reviewer in newReviewInfo.Reviewers)
                        {
                            // The initial value is overwritten by TryGetValue and is only read
                            // when the id was found.
                            ReviewerStatus reviewerStatus = ReviewerStatus.Pending;
                            if (previousReviewersDict.TryGetValue(reviewer.UserId, out reviewerStatus))
                            {
                                previousReviewersDict.Remove(reviewer.UserId);
                                if (reviewer.Status != reviewerStatus)
                                {
                                    if (reviewer.Status == ReviewerStatus.Pending)
                                        result.IsWaitingForDiscussion = true;
                                    result.IsReviewerStatusChanged = true;
                                }
                            }
                            else
                                currentReviewersDict.Add(reviewer.UserId, reviewer.Status);
                        }
                    // For a new review, the initial reviewers are not reported as a reviewer
                    // change.
                    if (previousReviewersDict.Count > 0 || currentReviewersDict.Count > 0)
                    {
                        if (previousReview != null)
                        {
                            result.IsReviewersChanged = true;
                        }
                    }
                }
                // When the review is accepted and a previous state exists, a moderator who also
                // changed something other than status gets IsCloseAndChange. Otherwise,
                // IsModeratorCanChange is set if any previous reviewer other than the moderator
                // had not accepted.
                if (review.Status == ReviewStatus.Accepted && reviewInfo != null)
                {
                    if (userInfo.IsModerator && result.IsChangesExceptStatus())
                    {
                        result.IsCloseAndChange = true;
                    }
                    else
                    {
                        result.IsModeratorCanChange = reviewInfo.Reviewers.Any(reviewer => reviewer.Status != ReviewerStatus.Accepted && reviewInfo.Review.ModeratorId != reviewer.UserId);
                    }
                }

                // this.reviewInfo is the field, and it takes priority over the parameter's
                // reviewers. IsLGTMAvailable then requires a known reviewer list and an existing
                // review moving from a non-Pending status back to Pending.
                Reviewer[] newReviewers = this.reviewInfo.Reviewers ?? (reviewInfo != null ? reviewInfo.Reviewers : null);
                result.IsLGTMAvailable = newReviewers != null && review.Status == ReviewStatus.Pending && previousReview != null &&
                                         previousReview.Status != ReviewStatus.Pending;
                return result;
            }

            /// <summary>
            /// Returns the full name of the user with the given id, or "Unknown" when no user
            /// matches. The query is run once to count and again to fetch.
            /// </summary>
            private string GetProjectRoleByIdName(ReviewAssistantContext rContext, Guid id)
            {
                var pr = rContext.Users.Where(r => r.Id == id);
                if (pr.Count() > 0)
                    return pr.First().FullName;
                return "Unknown";
            }

            /// <summary>
            /// Turns an error result into an exception so that the calling operation stops at this
            /// point.
            /// </summary>
            private void CheckOperationResult(OperationResult operationResult)
            {
                if (operationResult.IsError)
                    throw new OperationResultException(operationResult);
            }

            private void ThrowOperationResult(OperationResultStatus status, string message)
            {
                // The exception's timestamp comes from the project's clock when a project is
                // loaded, and from DateTimeHelper.Now otherwise.
                throw new OperationResultException(status, message, _Project != null ? _Project.GetCurrentTime() : DateTimeHelper.Now);
            }

            #endregion

            #region Nested Classes

            /// <summary>
            /// A read-only snapshot of one user's relation to a review. Roles is derived once in
            /// the constructor from the flags, and IsAdministrator is not among its inputs, because
            /// the last argument passed is fixed at false.
            /// </summary>
            internal sealed class ReviewUserInfo
            {
                public ReviewUserInfo(CurrentUser user, bool isAuthor, bool isModerator, bool isReviewer, bool isAssignee, bool isWatcher, bool isProjectAdmin, bool isAdministrator)
                {
                    User = user;
                    IsAuthor = isAuthor;
                    IsModerator = isModerator;
                    IsReviewer = isReviewer;
                    IsAssignee = isAssignee;
                    IsWatcher = isWatcher;
                    IsProjectAdmin = isProjectAdmin;
                    IsAdministrator = isAdministrator;
                    Roles = ServiceUtils.GetReviewRoles(isWatcher, isAuthor, isReviewer, isModerator, isAssignee, isProjectAdmin, false);
                }

                public CurrentUser User { get; private set; }

                public bool IsAuthor { get; private set; }

                public bool IsModerator { get; private set; }

                public bool IsReviewer { get; private set; }

                public bool IsAssignee { get; private set; }

                public bool IsWatcher { get; private set; }

                public bool IsProjectAdmin { get; private set; }

                public bool IsAdministrator { get; private set; }

                public IList<ReviewRole> Roles { get; private set; }
            }

            /// <summary>
            /// A read-only record of a user's project role, together with their moderator and
            /// author flags.
            /// </summary>
            internal sealed class ProjectUserInfo
            {
                public ProjectUserInfo(Guid userId, bool isModerator, bool isAuthor, ProjectRole role)
                {
                    UserId = userId;
                    IsModerator = isModerator;
                    IsAuthor = isAuthor;
                    Role = role;
                }

                public Guid UserId { get; private set; }

                public bool IsModerator { get; private set; }

                public ProjectRole Role { get; private set; }

                public bool IsAuthor { get; private set; }
            }

            #endregion
        }

        private sealed partial class ReviewsReciever
        {
            /// <summary>
            /// These fields are shared state set by SearchReviews, and HasRepositoryRevision reads
            /// myReviewsFilter, so SearchReviews must run first.
            /// </summary>
            private ReviewAssistantContext myReviewAssistantContext;
            private ReviewsFilter myReviewsFilter;
            private bool myHasExtraConditions;

            /// <summary>
            /// Always returns Ok. When no project is accessible, reviewsApiInfo.Reviews stays an
            /// empty list.
            /// </summary>
            internal OperationResult SearchReviews(ReviewsFilter filter, ReviewAssistantContext reviewAssistantContext, out ReviewsApiInfo reviewsApiInfo)
            {
                myReviewAssistantContext = reviewAssistantContext;
                myReviewsFilter = filter;
                reviewsApiInfo = new ReviewsApiInfo();
                reviewsApiInfo.Reviews = new List<ReviewApiInfo>();

                List<Project> accessibleProjects = GetAccessibleProjects();
                // The filter has extra conditions when any of its user, revision, comment or title
                // lists is non-empty. This flag is set before GetAccessibleReviews runs.
                myHasExtraConditions = myReviewsFilter.Users.Count > 0 || myReviewsFilter.Revisions.Count > 0 ||
                                       myReviewsFilter.Comments.Count > 0 || myReviewsFilter.Titles.Count > 0;
                if (accessibleProjects.Count() > 0)
                {
                    GetAccessibleReviews(reviewsApiInfo.Reviews, accessibleProjects);
                }
                return OperationResult.Ok;
            }

            /// <summary>
            /// Sorts the caller's list in place by repository description, then joins each
            /// repository's edition revisions in creation order with ';'. Editions "10", null and
            /// "12" give "10;;12", because Trim strips separators only at the ends.
            /// </summary>
            private static List<RepositoryApiInfo> GetRepositories(List<ReviewRepository> repositories)
            {
                List<RepositoryApiInfo> result = new List<RepositoryApiInfo>();
                if (repositories != null)
                {
                    repositories.Sort((rep1, rep2) => rep1.Repository.Description.CompareTo(rep2.Repository.Description));
                    foreach (ReviewRepository repository in repositories)
                    {
                        RepositoryApiInfo repInfo = new RepositoryApiInfo();
                        repInfo.Id = repository.Id;
                        repInfo.Name = repository.Repository.Description;
                        repInfo.Revisions = string.Empty;
                        foreach (ReviewEdition edition in repository.Editions.OrderBy(edition => edition.RowInfo.Created))
                            repInfo.Revisions += edition.RevisionsEx + ";";
                        repInfo.Revisions = repInfo.Revisions.Trim(';');
                        result.Add(repInfo);
                    }
                }
                return result;
            }

            /// <summary>
            /// accessibleProject is null when the review's project is not in the accessible list.
            /// </summary>
            private static void AddReviewToList(List<Project> accessibleProjects, Review dataReview, ReviewApiInfo actualReviewApiInfo)
            {
                Review review = dataReview;
                Project accessibleProject = accessibleProjects.FirstOrDefault(project => project.Id == review.ProjectId);
                actualReviewApiInfo.Review = ModelMapper.ToReviewModel(review);
                actualReviewApiInfo.Project = accessibleProject;
            }

            /// <summary>
            /// Returns true when any edition's ';'-separated revisions share a value with the
            /// filter's revisions, ignoring case. For example, "a1;b2" matches the filter "B2".
            /// </summary>
            private bool HasRepositoryRevision(List<ReviewRepository> repositories)
            {
                foreach (ReviewRepository repository in repositories)
                {
                    foreach (ReviewEdition edition in repository.Editions)
                    {
                        if (edition.RevisionsEx != null)
                            if (edition.RevisionsEx.Split(';').Intersect(myReviewsFilter.Revisions, StringComparer.OrdinalIgnoreCase).Any())
                                return true;
                    }
                }
                return false;
            }

            private void SortReviews(List<ReviewApiInfo> reviews)
            {
                // Orders reviews by Modified, newest first, and breaks ties by Id in descending
                // order, so the result does not depend on the input order.
                reviews.Sort((r1, r2) =>
                {
                    int result = r2.Review.RowInfo.Modified.CompareTo(r1.Review.RowInfo.Modified);
                    if (result == 0)
                        return r2.Review.Id.CompareTo(r1.Review.Id);
                    return result;
                });
            }
        }
        #endregion
    }
}
