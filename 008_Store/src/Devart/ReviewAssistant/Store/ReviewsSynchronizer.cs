/*
 * Synchronizes reviews through the base item synchronizer, supplying the review collection from
 * current storage and the call that sends one review to the service. Sending flattens a review's
 * reviewers, assignees, watchers, repositories, editions and file items into a ReviewInfo and
 * passes it by reference to the service. It then links the returned child objects onto the
 * returned review and copies that review into the local item. ApplyReviewInfo does the linking: it
 * sets each child's back-reference and adds the child to its parent's collection, matching
 * editions to repositories and file items to editions by id.
 */
#region Using directives
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Contracts;

#endregion 

namespace Devart.ReviewAssistant.Store
{
  public class ReviewsSynchronizer : ItemsSynchronizer<Review>
  {
    internal ReviewsSynchronizer(SyncService syncService):base(syncService){}

    #region public ReviewsSynchronizer Members

    /// <summary>
    /// Returns the first reviewer with the given user id. Returns null when the review is not found
    /// or the user is not a reviewer.
    /// </summary>
    public Reviewer GetReviewer(Guid reviewId, Guid userId)
    {
      Review review = GetItemById(reviewId);

      if (review != null)
      {
        foreach (Reviewer reviewer in review.Reviewers)
        {
          if (reviewer.UserId == userId)
          {
            return reviewer;
          }
        }
      }

      return null;
    }
    #endregion

    /// <summary>
    /// Children are appended to the review's collections without clearing them first, so they are
    /// added again if the review already holds them.
    /// </summary>
    internal static void ApplyReviewInfo(ReviewInfo reviewInfo)
    {
      Review review = reviewInfo.Review;

      if (reviewInfo.Reviewers != null)
        foreach (Reviewer reviewer in reviewInfo.Reviewers)
        {
          reviewer.Review = review;
          review.Reviewers.Add(reviewer);
        }
      if (reviewInfo.Assignees != null)
        foreach (ReviewAssignee assignee in reviewInfo.Assignees)
        {
          assignee.Review = review;
          review.Assignees.Add(assignee);
        }
      if (reviewInfo.Watchers != null)
        foreach (Watcher watcher in reviewInfo.Watchers)
        {
          watcher.Review = review;
          review.Watchers.Add(watcher);
        }
      
      if (reviewInfo.Repositories != null)
      {
        // Dictionary.Add throws ArgumentException if two repositories share an id.
        Dictionary<Guid, ReviewRepository> repositoriesMap = new Dictionary<Guid, ReviewRepository>(); 
        foreach (ReviewRepository reviewRepository in reviewInfo.Repositories)
        {
          repositoriesMap.Add(reviewRepository.Id, reviewRepository);
          reviewRepository.Review = review;
          review.Repositories.Add(reviewRepository);
        }

        if (reviewInfo.Editions != null)
        {
          Dictionary<Guid, ReviewEdition> editionsMap = new Dictionary<Guid,ReviewEdition>();
          // Sorting by EditionNo puts each repository's Editions in ascending order whatever order
          // the service returns. Editions whose repository id is not in the map are dropped, and
          // so are their file items.
          Array.Sort(reviewInfo.Editions, delegate(ReviewEdition x, ReviewEdition y)
          {
            return x.EditionNo.CompareTo(y.EditionNo);
          });
          foreach (ReviewEdition edition in reviewInfo.Editions)
          {
            ReviewRepository reviewRepository;
            if (repositoriesMap.TryGetValue(edition.ReviewRepositoryId, out reviewRepository))
            {
              editionsMap.Add(edition.Id, edition);
              edition.ReviewRepository = reviewRepository;
              reviewRepository.Editions.Add(edition);
            }
          }

          if (reviewInfo.FileItems != null)
          {
            foreach (FileItem fileItem in reviewInfo.FileItems)
            {
              ReviewEdition edition;
              // File items whose edition id matches no linked edition are dropped.
              if (editionsMap.TryGetValue(fileItem.ReviewEditionId, out edition))
              {
                fileItem.ReviewEdition = edition;
                edition.FileItems.Add(fileItem);
              }
            }
          }
        }
      }
    }

    #region Protected members

    protected override GuidItemCollection<Review> GetItemCollection()
    {
      return Storage.GetCurrentData().Reviews;
    }

    /// <summary>
    /// The arrays and lists take the children as they are at the time of the call; the service
    /// receives only this flat copy.
    /// </summary>
    protected override OperationResult SendItemInternal(IReviewAssistantService reviewAssistantService,
      LoginInfo loginInfo, Review item)
    {
      Reviewer[] reviewers = new Reviewer[item.Reviewers.Count];
      item.Reviewers.CopyTo(reviewers, 0);
      ReviewAssignee[] assignees = new ReviewAssignee[item.Assignees.Count];
      item.Assignees.CopyTo(assignees, 0);
      Watcher[] watchers = new Watcher[item.Watchers.Count];
      item.Watchers.CopyTo(watchers, 0);

      List<FileItem> fileItems = new List<FileItem>();
      List<ReviewEdition> editionItems = new List<ReviewEdition>();
      List<ReviewRepository> repositoryItems = new List<ReviewRepository>();
      foreach (ReviewRepository repository in item.Repositories)
      {
        repositoryItems.Add(repository);
        foreach (ReviewEdition edition in repository.Editions)
        {
          editionItems.Add(edition);
          foreach (FileItem fileItem in edition.FileItems)
            fileItems.Add(fileItem);
        }
      }

      ReviewInfo reviewInfo = new ReviewInfo
        {
          Review = item,
          Reviewers =  reviewers, 
          Assignees =  assignees,
          Watchers = watchers,
          Repositories = repositoryItems.ToArray(),
          Editions = editionItems.ToArray(),
          FileItems = fileItems.ToArray()
        };

      // The service can replace reviewInfo through ref, and the steps below use whatever it
      // returns.
      var operationResult = reviewAssistantService.SendReview(loginInfo, ref reviewInfo);

      // Links the returned children, then copies the returned review into the local item, with
      // EndUpdate in finally. The service's operation result is returned as is.
      item.BeginUpdate();
      try
      {
        ApplyReviewInfo(reviewInfo);
        item.Assign(reviewInfo.Review);
      }
      finally
      {
        item.EndUpdate();
      }
      return operationResult;
    }
    #endregion

    /// <summary>
    /// Throws InvalidCastException if the storage collection is not a GuidReviewCollection. The id
    /// is passed to GetReviewByReviewRepository.
    /// </summary>
    internal Review FindReview(Guid id)
    {
      return ((GuidReviewCollection)this.GetItemCollection()).GetReviewByReviewRepository(id);
    }

  }
}
