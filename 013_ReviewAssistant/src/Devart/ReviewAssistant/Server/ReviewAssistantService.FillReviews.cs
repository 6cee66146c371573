/*
 * Builds the review list for one filter request. It pages through non-deleted reviews in the given
 * project ids, keeps those whose status and the caller's roles satisfy the filter type, and
 * attaches repository editions to the matches. It also reports reviews changed since the client's
 * version that are no longer in the matched set. The outputs are the response data, every matched
 * id and the earliest creation time among matched reviews.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using Subject = Devart.ReviewAssistant.Server.UserLogin;
using ReviewRepository = Devart.ReviewAssistant.Data.ReviewRepository;

namespace Devart.ReviewAssistant.Server
{
  sealed partial class ReviewAssistantService : IReviewAssistantHelp, IReviewAssistantService
  {
    private void FillReviews(ReviewAssistantContext context, Subject subject, DataFilter dataFilter, IList<Guid> knownReviewsIds, out ReviewsData data, out List<Guid> oldDataReviewsIds, out DateTime revisionDateTime)
    {
      // Starts at MaxValue so the first matched review lowers it; if nothing matches, it stays
      // MaxValue.
      revisionDateTime = DateTime.MaxValue;
      var filterReviews = new HashSet<Guid>();
      var resultReviews = new List<ReviewInfo>();
      var maxItems = ReviewFilters.GetMaxItems(dataFilter.FilterType);

      var filter = context.Reviews
        .Include(r => r.Reviewers)
        .Include(r => r.Assignees)
        .Include(r => r.Watchers)
        .Where(r => !r.IsDeleted && knownReviewsIds.Contains(r.ProjectId));
      var reviewFilterStatuses = ReviewFilters.GetStatuses(dataFilter.FilterType);
      if (reviewFilterStatuses != null)
        filter = filter.Where(r => reviewFilterStatuses.Contains(r.Status));

      var order = 0;
      var chunkSize = 0;
      // A positive cap pages newest-first by row version in chunks of twice the cap, at least 100:
      // a cap of 30 gives 100, a cap of 80 gives 160. With no cap, chunkSize stays 0 and the loop
      // makes one unpaged pass.
      if (maxItems > 0)
      {
        filter = filter.OrderByDescending(r => r.RowInfo.Version);
        chunkSize = Math.Max(maxItems * 2, 100);
      }
      var stop = false;
      var chunk = 0;
      do
      {
        var filterChunk = filter.AsNoTracking();
        if (chunkSize > 0)
          filterChunk = filterChunk.Skip(order).Take(chunkSize);
        chunk = 0;

        foreach (var review in filterChunk)
        {
          chunk++;
          // Ids already matched are skipped, so a review read again on a later page is not added
          // twice.
          if (!filterReviews.Contains(review.Id))
          {
            var status = review.Status;
            bool satisfyShowClosed;
            if (ReviewFilters.IsReviewMatched(dataFilter.FilterType, status, out satisfyShowClosed))
            {
              // When the first check needs role information, the caller's relation to the review
              // is computed and the filter is checked again with those roles.
              if (satisfyShowClosed)
              {
                ReviewerStatus? reviewerStatus = null;
                foreach (var reviewer in review.Reviewers)
                {
                  if (reviewer.UserId == subject.UserId)
                  {
                    reviewerStatus = reviewer.Status;
                    break;
                  }
                }

                // Queued means the review has no reviewers at all, the caller is neither assignee
                // nor moderator, and the caller's project role is not Viewer.
                var isQueued =
                  !review.Reviewers.Any()
                  && !review.Assignees.Any(ra => ra.UserId == subject.UserId)
                  && review.ModeratorId != subject.UserId
                  && subject.GetProjectRole(review.ProjectId) != ProjectRole.Viewer;

                var projectRole = subject.GetProjectRole(review.ProjectId);
                
                bool isReviewer = projectRole == ProjectRole.Owner;
                bool isModerator = review.ModeratorId.HasValue && review.ModeratorId == subject.UserId;
                bool isMemberOfResource = reviewerStatus.HasValue;
                bool isAssignee = review.Assignees.Any(ra => ra.UserId == subject.UserId);
                bool isAuthor = review.AuthorId == subject.UserId;
                bool isWatcher = review.Watchers.Any(rw => rw.UserId == subject.UserId);
                bool isQueuedReader = isQueued;

                var roles = ServiceUtils.GetReviewRoles(isReviewer, isModerator, isMemberOfResource, isAssignee, isAuthor, isWatcher, isQueuedReader);

                if (!ReviewFilters.IsReviewMatched(dataFilter.FilterType, status, roles, reviewerStatus))
                  continue;
              }

              // Past the cap, reviews are still taken while their version is at least
              // VersionSince. With a cap of 10 and VersionSince 500, an eleventh review at version
              // 520 is added, and one at 480 ends the scan.
              if (maxItems > 0 && filterReviews.Count >= maxItems)
              {
                if (!dataFilter.VersionSince.HasValue || review.RowInfo.Version < dataFilter.VersionSince.Value)
                {
                  stop = true;
                  break;
                }
              }

              // Counted before FilterMatches, so the cap and oldDataReviewsIds include reviews
              // that the secondary filter leaves out of the result.
              filterReviews.Add(review.Id);

              if (review.RowInfo.Created < revisionDateTime) revisionDateTime = review.RowInfo.Created;

              if (ServiceUtils.FilterMatches(review, dataFilter))
              {
                var reviewInfo = new ReviewInfo();
                reviewInfo.Review = review.GetReview();
                reviewInfo.Review.Status = status;

                ServiceUtils.SetParticipantCollections(reviewInfo, review);

                resultReviews.Add(reviewInfo);
              }
            }
          }
        }

        // A full chunk means more rows may follow, so the offset advances (100 rows read with
        // chunkSize 100 moves order to 100). A short chunk ends the loop.
        if ((chunkSize > 0) && (chunk >= chunkSize))
        {
          order += chunkSize;
        }
        else
        {
          stop = true;
        }

      } while (!stop);

      var reviewRepositories = new List<ReviewRepository>();
      // Repositories with their editions and file items are loaded in batches of review ids and
      // then grouped per review.
      foreach (var idChunk in ArrayHelper.GetIdChunks(resultReviews, reviewInfo => reviewInfo.Review.Id))
      {
        reviewRepositories.AddRange(
          context.ReviewRepositories.Include(rr => rr.Editions.Select(re => re.FileItems)).Where(
            rr => idChunk.Contains(rr.ReviewId)).ToList());
      }

      var reviewsRepositories = reviewRepositories.GroupBy(rr => rr.ReviewId, r => r)
        .ToDictionary(g => g.Key, g => g.ToList());

      foreach (var reviewInfo in resultReviews)
      {
        List<ReviewRepository> editionRepositories;
        // Reviews without repositories leave editionRepositories null when it is passed on.
        reviewsRepositories.TryGetValue(reviewInfo.Review.Id, out editionRepositories);
        ServiceUtils.SetExtendedCollections(reviewInfo, editionRepositories);
      }

      oldDataReviewsIds = filterReviews.ToList();

      Guid[] removedReviews = new Guid[0];
      // A negative Version returns no removals. Otherwise, reviews in these projects with a newer
      // version that were not matched, deleted ones included, are reported as removed.
      if (dataFilter.Version >= 0)
      {
        var newDataReviewsIds = new HashSet<Guid>(context.Reviews.Where(r =>
          r.RowInfo.Version > dataFilter.Version &&
          knownReviewsIds.Contains(r.ProjectId)).Select(r => r.Id));
        newDataReviewsIds.ExceptWith(oldDataReviewsIds);

        removedReviews = newDataReviewsIds.ToArray();
      }

      data = new ReviewsData { Reviews = resultReviews.ToArray(), RemovedReviews = removedReviews };
    }
  }
}
