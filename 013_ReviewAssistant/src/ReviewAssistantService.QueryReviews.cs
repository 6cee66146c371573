/*
 * Selects the reviews a user should see for one list filter. It reads the user's non-deleted
 * project reviews, page by page when the filter has an item limit, and passes each through a
 * status check and, when asked, a role check. Every accepted id is recorded, but only reviews that
 * pass IsVersionAfter get full models, which then receive their repositories, editions and file
 * items in batched queries. Last, it lists ids that changed since the client's version but fall
 * outside the result, so the client can drop them.
 */
using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceProcess;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using Microsoft.Win32;

internal sealed partial class ReviewAssistantService : IReviewAssistantService, IReviewAssistantHelp
{
	private void QueryReviews(ReviewAssistantContext context, UserSession session, DataFilter filter, IList<Guid> projectIds,
		out ReviewsData reviewsData, out List<Guid> notModified, out DateTime lastTime)
	{
		// Lowered to the earliest Created time among accepted reviews; stays MaxValue when nothing
		// is accepted.
		lastTime = DateTime.MaxValue;
		// Ids already accepted are skipped, so a review met on more than one page is counted once.
		var resultReviews = new HashSet<Guid>();
		var reviewInfos = new List<ReviewInfo>();
		int maxItems = ReviewFilters.GetMaxItems(filter.FilterType);

		var queryable1 = context.Reviews.Include(r => r.Reviewers).Include(r => r.Assignees).Include(r => r.Watchers).Where(r => !r.IsDeleted && projectIds.Contains(r.ProjectId));
		var queryable2 = queryable1;
		List<ReviewStatus> statuses = ReviewFilters.GetStatuses(filter.FilterType);
		if (statuses != null)
			queryable2 = queryable2.Where(r => statuses.Contains(r.Status));

		const int takePageSize = 100;

		var skip = 0;
		var take = 0;
		if (maxItems > 0)
		{
			queryable2 = queryable2.OrderByDescending(r => r.RowInfo.Version);
			// Newest versions come first. For example, a limit of 30 gives pages of 100 and a
			// limit of 80 gives pages of 160. Without a limit, take stays 0 and the whole query is
			// read in one pass.
			take = Math.Max(maxItems * 2, takePageSize);
		}
		var done = false;
		int lastPageItemCount;
		do
		{
			var queryable3 = queryable2.AsNoTracking();
			if (take > 0)
				queryable3 = queryable3.Skip(skip).Take(take);

			lastPageItemCount = 0;
			foreach (var r in queryable3)
			{
				++lastPageItemCount;
				if (resultReviews.Contains(r.Id))
				{
					continue;
				}
				
				var status = r.Status;
				if (!ReviewFilters.IsReviewMatched(filter.FilterType, status, out var processWithRoles))
					continue;

				if (processWithRoles)
				{
					// Null means the user is not among the reviewers.
					ReviewerStatus? rstatus = null;
					foreach (var reviewer in r.Reviewers)
					{
						if (reviewer.UserId == session.UserId)
						{
							rstatus = reviewer.Status;
							break;
						}
					}

					// True only when the review has no reviewers, the user is neither an assignee
					// nor the moderator, and the user has a role in the project.
					var isReviewer = r.Reviewers.Count() == 0 && 
					                 (!r.Assignees.Any(a => a.UserId == session.UserId) && 
					                  (r.ModeratorId == null || r.ModeratorId != session.UserId)) && 
					                 session.GetActualProjectRole(r.ProjectId) != ProjectRole.Viewer;

					var roles = ReviewHelpers.BuildReviewRoles(
						session.GetActualProjectRole(r.ProjectId) == ProjectRole.Owner,

						r.ModeratorId != null && r.ModeratorId == session.UserId, rstatus != null, // moderator, reviewer
						r.Assignees.Any(x => x.UserId == session.UserId),
						r.AuthorId == session.UserId,
						r.Watchers.Any(x => x.UserId == session.UserId),
						isReviewer);
					if (!ReviewFilters.IsReviewMatched(filter.FilterType, status, roles, rstatus))
						continue;
				}

				// если версия отзыва у пользователя меньше минимума или равна, то мы смотрим только на обновления и не загружаем старые отзывы
				if (maxItems > 0 && resultReviews.Count >= maxItems)
				{
					// Past the limit, reviews whose version is at least VersionSince are still
					// added, so recent updates are not cut off; the first older one ends the whole
					// search.
					if (filter.VersionSince == null || r.RowInfo.Version < filter.VersionSince.Value)
					{
						done = true;
						break;
					}
				}

				resultReviews.Add(r.Id);
				if (r.RowInfo.Created < lastTime)
					lastTime = r.RowInfo.Created;
				// Reviews failing this check still count in the id list but send no data.
				if (ReviewHelpers.IsVersionAfter(r, filter))
				{
					var reviewInfo = new ReviewInfo {Review = ModelMapper.ToReviewModel(r)};
					reviewInfo.Review.Status = status;
					ReviewHelpers.MapReviewPeople(reviewInfo, r);
					reviewInfos.Add(reviewInfo);
				}
			}

			// A page shorter than take means the query is exhausted.
			if (take <= 0 || lastPageItemCount < take)
				done = true;
			else
				skip += take;
		}
		while (!done);

		var loadedReviewRepos = new List<ReviewRepository>();
		// One query per id chunk keeps each Contains list bounded.
		foreach (var idChunk in reviewInfos.GetIdChunks(ri => ri.Review.Id))
		{
			loadedReviewRepos.AddRange(context.ReviewRepositories.Include(x => x.Editions.Select(e => e.FileItems)).Where(x => idChunk.Contains(x.ReviewId)).ToList());
		}

		var groupedLoaded = loadedReviewRepos.GroupBy(r => r.ReviewId).ToDictionary(g => g.Key, g => g.ToList());
		foreach (var reviewInfo in reviewInfos)
		{
			// A review with no repositories gets null here.
			groupedLoaded.TryGetValue(reviewInfo.Review.Id, out var reviewRepositories);
			ReviewHelpers.MapReviewRepositories(reviewInfo, reviewRepositories);
		}

		notModified = resultReviews.ToList();

		var removedIds = new Guid[] { };
		if (filter.Version >= 0)
		{
			// This query does not exclude deleted reviews, so deleted ones and those that no
			// longer match the filter show up as removed. A negative client version skips this and
			// sends an empty list.
			var updatedIds = context.Reviews.Where(r => r.RowInfo.Version > filter.Version && projectIds.Contains(r.ProjectId)).Select(r => r.Id);
			var removedIdsSet = new HashSet<Guid>(updatedIds);
			removedIdsSet.ExceptWith(notModified);
			removedIds = removedIdsSet.ToArray();
		}

		reviewsData = new ReviewsData { Reviews = reviewInfos.ToArray(), RemovedReviews = removedIds };
	}
}
