/*
 * Saves the repositories, editions and file items of a review sent by a client. It also works out
 * a review status from reviewers and open comments, refreshes comment timestamps when review
 * membership or state changes, and queues notification mail. Every method reads the incoming data
 * from the shared reviewInfo field. SaveRepositories, SetReviewStatus and SaveComments work
 * through the context from _Project.GetContext(), while SendNotification opens, fills and saves
 * its own context. SaveRepositories first links the incoming models into one graph, then matches
 * it against the stored rows: stored repositories absent from the input are removed, matched ones
 * are kept, and new ones are mapped and added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using ReviewSendKind = Devart.ReviewAssistant.Server.ReviewPermissions;
using NotificationArgs = Devart.ReviewAssistant.Server.ReviewOperationResult;
using ProjectRoleType = Devart.ReviewAssistant.Common.ProjectRole;
using ResolutionStatus = Devart.ReviewAssistant.Common.CommentStatus;
using Reviewer = Devart.ReviewAssistant.Server.ReviewerFilters;

namespace Devart.ReviewAssistant.Server
{
  partial class ReviewAssistantService
  {
    private sealed partial class ReviewSender
    {
      private void SaveRepositories(Review review)
      {
        // When no repositories were sent, nothing is matched, so stored repositories are neither
        // removed nor touched.
        if (reviewInfo.Repositories == null || reviewInfo.Repositories.Length == 0) return;

        Dictionary<Guid, Models.ReviewRepository> newModelRepositories;
        Dictionary<Guid, Models.ReviewEdition> newModelEditionsDict;

        // Both maps are keyed by Id, so a repeated repository or edition Id in the input makes
        // Dictionary.Add throw.
        newModelRepositories = new Dictionary<Guid, Models.ReviewRepository>();
        newModelEditionsDict = new Dictionary<Guid, Models.ReviewEdition>();

        foreach (Models.ReviewRepository newRepository in reviewInfo.Repositories)
        {
          newRepository.Review = reviewInfo.Review;
          reviewInfo.Review.Repositories.Add(newRepository);

          newModelRepositories.Add(newRepository.Id, newRepository);
        }

        if (reviewInfo.Editions != null)
        {
          foreach (Models.ReviewEdition newEdition in reviewInfo.Editions)
          {
            Models.ReviewRepository repository;

            // An edition whose ReviewRepositoryId names no incoming repository stays unlinked but
            // is still indexed, so its file items are attached to it; the saving loop below only
            // walks newRepository.Editions.
            if (newModelRepositories.TryGetValue(newEdition.ReviewRepositoryId, out repository))
            {
              newEdition.ReviewRepository = repository;
              repository.Editions.Add(newEdition);
            }

            newModelEditionsDict.Add(newEdition.Id, newEdition);
          }

          if (reviewInfo.FileItems != null)
          {
            foreach (Models.FileItem fileItem in reviewInfo.FileItems)
            {
              Models.ReviewEdition edition;

              // A file item whose ReviewEditionId matches no incoming edition stays unattached.
              if (newModelEditionsDict.TryGetValue(fileItem.ReviewEditionId, out edition))
              {
                edition.FileItems.Add(fileItem);
                fileItem.ReviewEdition = edition;
              }
            }
          }
        }

        Dictionary<Guid, ReviewRepository> currentRepositoriesDict;
        Dictionary<Guid, ReviewRepository> unmatchedRepositoriesDict;

        currentRepositoriesDict = new Dictionary<Guid, ReviewRepository>();
        unmatchedRepositoriesDict = new Dictionary<Guid, ReviewRepository>();

        var repositories = _Project.GetContext().ReviewRepositories;

        {
          // ToArray runs the query once, so both maps hold the stored rows as they were before the
          // removal below.
          var e = repositories.Where(r => r.ReviewId == reviewInfo.Review.Id).ToArray();

          foreach (var r in e)
          {
            currentRepositoriesDict.Add(r.Id, r);
            // Both maps start with every stored repository; ids found in the input are then struck
            // from the second, leaving the ones the client dropped.
            unmatchedRepositoriesDict.Add(r.Id, r);
          }

          foreach (Models.ReviewRepository r in reviewInfo.Repositories)
            if (currentRepositoriesDict.ContainsKey(r.Id))
              unmatchedRepositoriesDict.Remove(r.Id);

          // Each dropped repository gets AddEmptyReviewEdition with int.MinValue before
          // RemoveRange marks it for deletion.
          foreach (ReviewRepository repository in unmatchedRepositoriesDict.Values)
            AddEmptyReviewEdition(repository, int.MinValue);
          _Project.GetContext().ReviewRepositories.RemoveRange(unmatchedRepositoriesDict.Values);

          foreach (Models.ReviewRepository newRepository in reviewInfo.Repositories)
          {
            ReviewRepository repository;

            if (currentRepositoriesDict.TryGetValue(newRepository.Id, out repository))
            {
              int editionNo;

              // For a kept repository the number is int.MinValue when its type is None, otherwise
              // the lowest incoming EditionNo: editions 3 and 5 give 3, and no incoming editions
              // leave int.MaxValue.
              if (repository.Repository.Info.Type == RepositoryType.None)
              {
                editionNo = int.MinValue;
              }
              else
              {
                editionNo = int.MaxValue;

                foreach (Models.ReviewEdition edition in newRepository.Editions)
                  editionNo = Math.Min(editionNo, edition.EditionNo);
              }

              AddEmptyReviewEdition(repository, editionNo);
            }
            else
            {
              // A repository not yet stored is mapped from the model and attached to the data
              // review passed in, not to the model review.
              repository = Mapper.ModelToData(newRepository);
              repository.Review = review;
              
              _Project.GetContext().ReviewRepositories.Add(repository);
            }

            // Kept and new repositories both pass through ResolveAndSetRowInfo, as does every
            // edition and file item added below.
            ServiceUtils.ResolveAndSetRowInfo(_Project, repository);

            foreach (Models.ReviewEdition newEdition in newRepository.Editions)
            {
              // Every incoming edition and its file items are added as new rows, under kept
              // repositories as well as new ones.
              ReviewEdition edition = Mapper.ModelToData(newEdition);

              ServiceUtils.ResolveAndSetRowInfo(_Project, edition);

              edition.ReviewRepository = repository;

              _Project.GetContext().ReviewEditions.Add(edition);

              foreach (Models.FileItem newFileItem in newEdition.FileItems)
              {
                FileItem fileItem = Mapper.ModelToData(newFileItem);

                ServiceUtils.ResolveAndSetRowInfo(_Project, fileItem);
                
                fileItem.Edition = edition;

                _Project.GetContext().FileItems.Add(fileItem);
              }
            }
          }
        }
      }

      /// <summary>
      /// Returns a status worked out from the incoming reviewers and the review's stored open
      /// comments; it assigns nothing itself.
      /// </summary>
      private ReviewStatus SetReviewStatus(Review currentData)
      {
        if (reviewInfo.Reviewers == null || reviewInfo.Reviewers.Length == 0) return ReviewStatus.Pending;

        // Comments written by members with the Viewer role do not count toward the status.
        Guid[] ignoredReviewerIds = currentData.Project.ProjectMembers
                                     .Where(m => m.IsRoleIn(ProjectRoleType.Viewer))
                                     .Select(m => m.UserId).ToArray();

        List<Guid> notIgnoredReviewerIds = reviewInfo.Reviewers.Where(r => !ignoredReviewerIds.Contains(r.UserId)).Select(r => r.UserId).ToList();

        // True when any reviewer that passes Reviewer.NotUnknownReviewer still has Pending status.
        bool unknownReviewerCommentExists =
          reviewInfo.Reviewers.Where(r => Reviewer.NotUnknownReviewer(r)).Any(r => r.Status == ReviewerStatus.Pending);

        // Yields the distinct types of open, non-deleted comments on this review written by
        // non-viewer reviewers; Status is compared through int casts.
        var commentTypes =
        _Project.GetContext().Comments.Where(e => e.ReviewId == reviewInfo.Review.Id && !e.IsDeleted &&
            (int)e.Status == (int)ResolutionStatus.Open && notIgnoredReviewerIds.Contains(e.AuthorId)).Select(e => e.Type).Distinct();

        bool acceptedCommentExists = commentTypes.Contains(CommentType.Question) || commentTypes.Contains(CommentType.Comment);

        // Types {Defect} give ReworkNeeded; {Defect, Question} skip this and give Pending if a
        // reviewer is pending, else Accepted; no comments and nobody pending give Pending.
        if (commentTypes.Contains(CommentType.Defect) && !acceptedCommentExists)
          return ReviewStatus.ReworkNeeded;

        if (unknownReviewerCommentExists)
          return ReviewStatus.Pending;

        if (acceptedCommentExists)
          return ReviewStatus.Accepted;
        
        return ReviewStatus.Pending;
      }
      
      /// <summary>
      /// Returns early unless something differs. Status, moderator, the reviewer Id set and the
      /// assignee Id set are compared in turn, and each later check runs only while no change has
      /// been found.
      /// </summary>
      private void SaveComments(ReviewInfo currentData, ReviewSendKind reviewSendKind)
      {
        Models.Review review = reviewInfo.Review;

        if (currentData == null || review == null)
          return;

        bool reviewChanged = review.Status != currentData.Review.Status
          || review.ModeratorId != currentData.Review.ModeratorId;

        if (!reviewChanged)
        {
          var reviewers = reviewInfo.Reviewers ?? new Models.Reviewer[0];
          var currentReviewers = currentData.Reviewers ?? new Models.Reviewer[0];

          var currentReviewersId = new HashSet<Guid>(currentReviewers.ToList().ConvertAll(r => r.Id));

          // Example: stored reviewers {A, B} and incoming {A, C} have equal lengths, but C is not
          // stored, so a change is reported.
          reviewChanged = reviewers.Length != currentReviewers.Length
            || reviewers.Any(n => !currentReviewersId.Contains(n.Id));
        }

        if (!reviewChanged)
        {
          var assignees = reviewInfo.Assignees ?? new Models.ReviewAssignee[0];
          var currentAssignees = currentData.Assignees ?? new Models.ReviewAssignee[0];

          var currentAssigneesId = new HashSet<Guid>(currentAssignees.ToList().ConvertAll(a => a.Id));

          reviewChanged = assignees.Length != currentAssignees.Length
            || assignees.Any(n => !currentAssigneesId.Contains(n.Id));
        }

        if (!reviewChanged)
          return;

        // On a change, every comment of the review gets a RowInfo with the project's modify
        // timestamp, as do the replies and positions of those comments; the rows are changed in
        // the context but not saved here.
        List<Guid> commentIds = new List<Guid>();
        
        foreach (Comment comment in _Project.GetContext().Comments.Where(c => c.ReviewId == review.Id))
        {
          comment.RowInfo = new RowInfo(comment.RowInfo, _Project.GetModifyTimeStamp());
          commentIds.Add(comment.Id);
        }
        
        foreach (Reply reply in _Project.GetContext().Replies.Where(r => commentIds.Contains(r.CommentId)))
          reply.RowInfo = new RowInfo(reply.RowInfo, _Project.GetModifyTimeStamp());

        foreach (CommentPosition p in _Project.GetContext().CommentPositions.Where(p => commentIds.Contains(p.CommentId)))
          p.RowInfo = new RowInfo(p.RowInfo, _Project.GetModifyTimeStamp());
      }

      private void SendNotification(ReviewInfo currentData, Guid userId)
      {
        // A separate context, disposed on exit, holds the mail queue entries so they are saved
        // apart from the project context.
        using (ReviewAssistantContext newContext = ReviewAssistantContext.Create())
        {
          NotificationLog log = new NotificationLog(newContext);
          MailCreator mailCreator = new MailCreator(newContext);

          NotificationArgs args = GetOperationResultFromRevisions(currentData, reviewInfo);
          
          // The acting user is excluded from the recipients.
          log.SetSkipAuthor(userId);
          
          // Nothing is loaded, queued or saved when the operation result needs no notification.
          if (args.NeedToNotify())
          {
            Review review = null;
            
            var reviews = newContext.Reviews.Where(r => r.Id == reviewInfo.Review.Id);
            
            // The review stays null when the new context has no row with this Id.
            if (reviews.Count() > 0)
              review = reviews.First();

            // For a new review the previous state is withheld and null is passed instead of
            // currentData.
            FillEventMailItems(review, args.IsNewReview() ? null : currentData, log, args.GetUsers());

            foreach (Guid notifiedUserId in log.GetRecipients())
            {
              MailQueueEntry entry = mailCreator.CreateReviewEmail(args, reviewInfo, currentData, userId, notifiedUserId);
              // Each recipient gets one entry, stamped with the create timestamp twice and the
              // modify timestamp once.
              entry.RowInfo = new RowInfo(_Project.GetCreateTimeStamp(), _Project.GetCreateTimeStamp(), _Project.GetModifyTimeStamp());
              newContext.MailQueueEntries.Add(entry);
            }

            // One save writes all queued entries together.
            newContext.SaveChanges();
          }
        }
      }
    }
  }
}
