/*
 * Resolves a project, and optionally a review and a comment, from the caller's filter text and
 * numeric ids. It fills ReviewStatusData with their ids, the review row version and a data filter
 * type under which the item should be listed for the caller. The caller is authenticated first.
 * The project is then matched either by a Guid or by a case-insensitive name. Each lookup that
 * fails returns DataNotFound. One context is created per call and disposed in the finally block,
 * and exceptions become an error result through HandleError.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using User = Devart.ReviewAssistant.Server.UserLogin;
using Comment = Devart.ReviewAssistant.Data.Comment;
using Project = Devart.ReviewAssistant.Data.Project;
using Review = Devart.ReviewAssistant.Data.Review;
using Reviewer = Devart.ReviewAssistant.Data.Reviewer;

namespace Devart.ReviewAssistant.Server {
  sealed partial class ReviewAssistantService {
    sealed partial class ReviewStatusReceiver {
      public OperationResult Invoke() {
        DateTime utcNow = DateTimeHelper.Now;
        // The fresh data is assigned before any check, so every early return leaves
        // ReviewStatusData holding this object and nothing found so far.
        this.AssignEmptyData(new ReviewStatusData());

        ReviewAssistantContext context = ReviewAssistantContext.Create();

        try {
          // Checking login information.
          User actionBy;
          Guid? subordinateId;

          OperationResult loginCheckResult = this._service.Authenticate(context, this._login, utcNow,
              out actionBy, out subordinateId);

          if (loginCheckResult.IsError)
            return loginCheckResult;

          // Checking project.
          IQueryable<Project> allProjects = context.Projects.Select(p => p);
          Guid projectId;

          // Text that parses as a Guid is matched only against project Ids. Any other text, such
          // as a project name, is compared with each Name ignoring case.
          if (!Guid.TryParse(this._filterText, out projectId))
            projectId = Guid.Empty;

          // The first matching project wins. If none matches, ProjectId keeps its initial value
          // and the check below returns DataNotFound.
          foreach (Project project in allProjects) {
            // Once a Guid has been parsed, the name comparison is never reached for any project.
            if (projectId != Guid.Empty) {
              if (project.Id != projectId)
                continue;

              this.ReviewStatusData.ProjectId = project.Id;
              break;
            }

            if (project.Name.Equals(this._filterText, StringComparison.InvariantCultureIgnoreCase)) {
              this.ReviewStatusData.ProjectId = project.Id;
              break;
            }
          }

          if (this.ReviewStatusData.ProjectId == Guid.Empty)
            return new OperationResult(OperationResultStatus.DataNotFound, utcNow);

          // Checking review.
          if (this._reviewNumericId > 0) {
            IQueryable<Review> reviews = context.Reviews.Include(r => r.Reviewers).
                Include(r => r.Assignees).Where(r => r.NumericId == this._reviewNumericId);

            // Zero matches and duplicate numeric ids both produce DataNotFound.
            if (reviews.Count() != 1)
              return new OperationResult(OperationResultStatus.DataNotFound, utcNow);

            Review review = reviews.FirstOrDefault();

            this.ReviewStatusData.ReviewId = review.Id;

            // This stays null when the caller is not among the reviewers, and its HasValue is what
            // tells GetReviewRoles whether the caller is a reviewer.
            ReviewerStatus? reviewerStatus = null;

            foreach (Reviewer reviewer in review.Reviewers) {
              if (reviewer.UserId == actionBy.Id) {
                reviewerStatus = reviewer.Status;
                break;
              }
            }

            // Only the Owner role in the review's project counts as manager.
            bool isManager = actionBy.GetProjectRole(review.ProjectId) == ProjectRole.Owner;

            List<ReviewRole> roles = ServiceUtils.GetReviewRoles(isManager, review.ModeratorId == actionBy.Id, reviewerStatus.HasValue,
                review.Assignees.Any(a => a.UserId == actionBy.Id), review.AuthorId == actionBy.Id,
                review.Watchers.Any(w => w.UserId == actionBy.Id), false);

            ReviewStatus status = review.Status;

            this.ReviewStatusData.ReviewRowVersion = review.RowInfo.Version;

            // The requested filter is kept when it already shows this review. Otherwise a filter
            // type is derived from the status, roles and reviewer status.
            if (ReviewFilters.IsReviewMatched(this._dataFilter, status, roles, reviewerStatus))
              this.ReviewStatusData.FilterType = this._dataFilter;
            else
              this.ReviewStatusData.FilterType = ReviewFilters.GetReviewFilterType(status, roles, reviewerStatus, true, this._dataFilter);
          }

          // Checking comment.
          if (this._commentNumericId > 0) {
            IQueryable<Comment> comments = context.Comments.Where(c => c.NumericId == this._commentNumericId);

            // Without a review id, only comments with no ReviewId qualify. With a review id, the
            // comment is matched by numeric id alone, and the filter type set for the review
            // stays.
            bool isStandaloneComment = this._reviewNumericId <= 0;

            if (isStandaloneComment)
              comments = comments.Where(c => c.ReviewId == null);

            if (comments.Count() != 1)
              return new OperationResult(OperationResultStatus.DataNotFound, utcNow);

            Comment comment = comments.FirstOrDefault();

            this.ReviewStatusData.CommentId = comment.Id;

            if (isStandaloneComment) {
              bool isManager = actionBy.GetProjectRole(comment.ProjectId) == ProjectRole.Owner;
              bool isAuthor = comment.AuthorId == actionBy.Id;

              List<CommentRole> commentRoles = ServiceUtils.GetCommentRoles(isManager, isAuthor, comment.AssigneeId == actionBy.Id, false);

              CommentStatus commentStatus = comment.Status;

              if (CommentFilters.IsCommentMatched(this._dataFilter, commentStatus, commentRoles))
                this.ReviewStatusData.FilterType = this._dataFilter;
              else {
                // Any comment role counts as permission for the "My" filters. For example, a
                // closed comment with an empty role list yields AllClosed, and an open one with
                // roles yields MyReviews.
                bool isViewAllowed = (commentRoles.Count > 0);

                this.ReviewStatusData.FilterType = (comment.Status == CommentStatus.Closed) ?
                    (isViewAllowed ? DataFilterType.MyClosed : DataFilterType.AllClosed) : (isViewAllowed ? DataFilterType.MyReviews : DataFilterType.AllReviews);
              }
            }
          }

          return new OperationResult(OperationResultStatus.Ok, utcNow);
        }
        catch (Exception ex) {
          // Exceptions are turned into an OperationResult instead of propagating to the caller.
          return ServiceUtils.HandleError(context, "Couldn't complete operation. {0}", ex, utcNow);
        }
        finally {
          // Runs on every path, including the early returns inside try.
          context.Dispose();
        }
      }
    }
  }
}
