/*
 * Handles the side effects of saving a review inside the change processor, whose methods share
 * currentInfo, context and projectState. RefreshCommentRows compares the incoming ReviewInfo with
 * currentInfo. When the status, moderator, reviewers or assignees differ, it restamps every
 * comment, reply and comment position of the review. ProcessReviewUpdate builds one change log
 * entry through BuildChangeLog and CreateLogEntry, adds it to a NotificationBatch, decides whether
 * to call NotifyParticipants, and commits the batch last. RemoveEditionsFrom deletes the editions
 * from a given number onward together with their file items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;

using ReviewEdition = Devart.ReviewAssistant.Data.ReviewEdition;

internal sealed partial class ReviewAssistantService : IReviewAssistantHelp, IReviewAssistantService
{
    private sealed partial class ReviewChangeProcessor
    {
      #region Private Methods

      /// <summary>
      /// Returns without touching anything when either side is null. The checks run cheapest first:
      /// status and moderator, then reviewers, then assignees, and each later check runs only while
      /// no change has been found.
      /// </summary>
      private void RefreshCommentRows(ReviewInfo value, CallerContext caller)
      {
        Review currentReview = currentInfo.Review;
        if (value == null || currentReview == null)
          return;

        bool hasChanges = currentReview.Status != value.Review.Status || value.Review.ModeratorId != currentReview.ModeratorId;
        if (!hasChanges)
        {
          var valueReviewers = currentInfo.Reviewers ?? new Reviewer[0];
          var reviewValueReviewers = value.Reviewers ?? new Reviewer[0];
          // Reviewers match when the counts are equal and every current UserId is in the incoming
          // set. For example, current A,B against incoming A,C has equal length, but B is missing,
          // so it counts as a change.
          var reviewValueReviewerIds = new HashSet<Guid>(reviewValueReviewers.ToList().ConvertAll<Guid>(GetReviewerId));
          hasChanges = valueReviewers.Length != reviewValueReviewers.Length || valueReviewers.Any(r => !reviewValueReviewerIds.Contains(r.UserId));
        }

        if (!hasChanges)
        {
          var valueAssignees = currentInfo.Assignees ?? new ReviewAssignee[0];
          var reviewValueAssignees = value.Assignees ?? new ReviewAssignee[0];

          var reviewValueAssigneeIds = new HashSet<Guid>(reviewValueAssignees.ToList().ConvertAll<Guid>(GetAssigneeId));
          hasChanges = valueAssignees.Length != reviewValueAssignees.Length || valueAssignees.Any(r => !reviewValueAssigneeIds.Contains(r.UserId));
        }

        if (!hasChanges)
          return;

        // commentIds collect
        var commentIds = new List<Guid>();
        // Comment ids are gathered while stamping so the reply and position queries below can
        // select rows by comment, which means those loops depend on this one running first.
        foreach (Comment item in context.GetDataContext().Comments.Where(c => c.ReviewId == currentReview.Id))
        {
          item.RowInfo = new RowInfo(item.RowInfo, context.GetModificationTime());
          commentIds.Add(item.Id);
        }

        foreach (Reply reply in context.GetDataContext().Replies.Where(r => commentIds.Contains(r.CommentId)))
          reply.RowInfo = new RowInfo(reply.RowInfo, context.GetModificationTime());

        foreach (CommentPosition commentPosition in context.GetDataContext().CommentPositions.Where(item => commentIds.Contains(item.CommentId)))
          commentPosition.RowInfo = new RowInfo(commentPosition.RowInfo, context.GetModificationTime());
      }

      /// <summary>
      /// Passes value into the earlier-state slot of BuildChangeLog and currentInfo into the
      /// later-state slot, so a null value yields a New entry. The log entry is added to the batch
      /// before any notification, and the batch is committed on every path, even when nobody is
      /// notified.
      /// </summary>
      private void ProcessReviewUpdate(ReviewInfo value, CallerContext caller)
      {
        NotificationBatch batch = new NotificationBatch(context.GetDataContext());
        bool doUpdateUsers;

        LogEntry log = BuildChangeLog(caller.CurrentUser.UserId, value, currentInfo, out doUpdateUsers);
        batch.AddLogEntry(log);
        Review currentReview = currentInfo.Review;

        // deleteReviewers holds when the stored review is Reviewed and the incoming reviewer list
        // contains someone other than the incoming moderator.
        bool deleteReviewers = currentReview.Status == ReviewStatus.Accepted && value != null && value.Reviewers.Any(r => r.UserId != value.Review.ModeratorId);

        var reviewers = currentInfo.Reviewers ?? (value != null ? value.Reviewers : null);
        // deleteAssignee needs some reviewer list, taken from currentInfo or else from value, and
        // a move of the status away from Active.
        bool deleteAssignee = reviewers != null && currentReview.Status == ReviewStatus.Pending && value != null && value.Review.Status != ReviewStatus.Pending;

        bool deleteReviewWork = value != null && !value.Review.IsDeleted && currentReview.IsDeleted;

        // Completed and InProgress reviews always notify. Other states notify only for a new
        // review, a change in people, or one of the three flags above.
        if (currentReview.Status == ReviewStatus.Accepted || currentReview.Status == ReviewStatus.ReworkNeeded
          || log.Type == LogEntryType.New || doUpdateUsers || deleteReviewers || deleteAssignee || deleteReviewWork)
        {
          // After a change in people the incoming lists are dropped, so only project users, the
          // moderator and the people in currentInfo are notified.
          if (doUpdateUsers)
            value = null;

          NotifyParticipants(currentReview, value, batch, log);
        }

        batch.Commit();
      }

      /// <summary>
      /// New entries go to project users selected by NotifiesOnNewReviews, plus
      /// NotifiesOnAllNewReviews when the project state reports an owner and the review has no
      /// reviewers. Other entries use NotifiesOnOldReviews. Then the moderator and each assignee,
      /// reviewer and watcher from value and from currentInfo are passed to NotifyUser, so a person
      /// on both lists is passed twice.
      /// </summary>
      private void NotifyParticipants(Review currentReview, ReviewInfo value, NotificationBatch batch, LogEntry log)
      {
        if (log.Type == LogEntryType.New)
        {
          batch.NotifyProjectUsers(log, currentReview.ProjectId, NotifiesOnNewReviews);

          if (projectState != null && projectState.IsOwner() && (currentInfo.Reviewers == null || currentInfo.Reviewers.Length == 0))
            batch.NotifyProjectUsers(log, currentReview.ProjectId, NotifiesOnAllNewReviews);
        }
        else
        {
          batch.NotifyProjectUsers(log, currentReview.ProjectId, NotifiesOnOldReviews);
        }

        if (currentReview.ModeratorId != null)
          batch.NotifyUser(currentReview.ModeratorId.Value, log);

        if (value != null)
        {
          if (value.Assignees != null)
            foreach (ReviewAssignee reviewAssignee in value.Assignees)
              batch.NotifyUser(reviewAssignee.UserId, log);

          if (value.Reviewers != null)
            foreach (Reviewer reviewer in value.Reviewers)
              batch.NotifyUser(reviewer.UserId, log);

          if (value.Watchers != null)
            foreach (Watcher watcher in value.Watchers)
              batch.NotifyUser(watcher.UserId, log);
        }

        if (currentInfo.Assignees != null)
          foreach (ReviewAssignee reviewAssignee in currentInfo.Assignees)
            batch.NotifyUser(reviewAssignee.UserId, log);
        if (currentInfo.Reviewers != null)
          foreach (Reviewer reviewer in currentInfo.Reviewers)
            batch.NotifyUser(reviewer.UserId, log);
        if (currentInfo.Watchers != null)
          foreach (Watcher watcher in currentInfo.Watchers)
            batch.NotifyUser(watcher.UserId, log);
      }

      /// <summary>
      /// Watchers do not count. The moderator check needs a non-null id, and the assignee and
      /// reviewer lists are read directly.
      /// </summary>
      private bool IsReviewParticipant(ReviewInfo entity, UserSession user)
      {
        Guid? moderatorId = entity.Review.ModeratorId;
        return moderatorId != null && moderatorId == user.UserId ||
               entity.Assignees.Any(a => a.UserId == user.UserId)
            || entity.Reviewers.Any(r => r.UserId == user.UserId);
      }

      /// <summary>
      /// Every edition numbered at or above fromEditionNo is removed. With editions 1 to 5 and
      /// fromEditionNo 3, editions 3, 4 and 5 and all their file items are removed.
      /// </summary>
      private void RemoveEditionsFrom(ReviewRepository repository, int fromEditionNo)
      {
        List<ReviewEdition> reviewEditions = new List<ReviewEdition>();
        List<FileItem> fileItems = new List<FileItem>();

        foreach (ReviewEdition edition in repository.Editions)
          if (edition.EditionNo >= fromEditionNo)
          {
            reviewEditions.Add(edition);
            foreach (FileItem item in edition.FileItems)
              fileItems.Add(item);
          }

        ReviewAssistantContext dataContext = context.GetDataContext();
        // File items are removed and saved before their editions, so the editions are no longer
        // referenced when they are deleted.
        dataContext.FileItems.RemoveRange(fileItems);
        dataContext.SaveChanges();

        dataContext.ReviewEditions.RemoveRange(reviewEditions);
        dataContext.SaveChanges();
      }

      /// <summary>
      /// Throws when valueAfter or its Review is null. A missing before state gives a New entry,
      /// and a deleted after state returns at once with a short DeleteReview entry and leaves
      /// doUpdateUsers false. Otherwise each detected difference appends one line to the message.
      /// </summary>
      private LogEntry BuildChangeLog(Guid userId, ReviewInfo valueBefore, ReviewInfo valueAfter, out bool doUpdateUsers)
      {
        if (valueAfter == null)
          throw new ArgumentNullException("value");
        Review modelAfter = valueAfter.Review;
        if (modelAfter == null)
          throw new ArgumentException("value");

        Review reviewBefore = valueBefore != null ? valueBefore.Review : null;
        string textBefore = string.Empty;
        int commentCount = 0;
        ReviewStatus? statusBefore = null;
        LogEntryType logEntryType;
        doUpdateUsers = false;

        if (valueBefore == null || valueBefore.Review == null)
        {
          logEntryType = LogEntryType.New;
        }
        else
        {
          if (modelAfter.IsDeleted)
            return CreateLogEntry(LogEntryType.DeleteReview, "Delete {0}", userId, modelAfter.Id);

          logEntryType = LogEntryType.ChangeReview;
          textBefore = reviewBefore.Title ?? string.Empty;
          // Edition counts are compared only upward: more editions logs a new edition line, and
          // fewer logs nothing.
          commentCount = valueBefore.Editions == null ? 0 : valueBefore.Editions.Count();
          statusBefore = reviewBefore.Status;
        }

        StringBuilder log = new StringBuilder();
        string formatLiteral = logEntryType == LogEntryType.New ? "Created {0}" : "Changed {0}";
        string textAfter = modelAfter.Title ?? string.Empty;
        int currentCommentCount = valueAfter.Editions == null ? 0 : valueAfter.Editions.Count();
        ReviewStatus? statusAfter = modelAfter.Status;

        if (textAfter != textBefore)
          log.AppendLine(string.Format(formatLiteral, textAfter));
        if (currentCommentCount > commentCount)
          log.AppendLine("New code review edition");

        if (statusAfter != statusBefore)
        {
          // Under a live project with SimpleWorkflow, a Reviewed status whose reviewers are all
          // approved is logged as Completed. All returns true for an empty list, so a review with
          // no reviewers also counts. Only the logged text changes, not the review.
          bool simpleWorkflow = context.GetDataContext().Projects.Any(p => !p.IsDeleted && p.Id == modelAfter.ProjectId && p.SimpleWorkflow);
          if (statusAfter.Value == ReviewStatus.Accepted)
          {
            if (simpleWorkflow && valueAfter.Reviewers.All(IsReviewerApproved))
              statusAfter = ReviewStatus.Accepted;
          }
          log.AppendLine(string.Format(ResourceDecoder.GetText(-1621925020), formatLiteral, EnumDescription.GetText<ReviewStatus>(statusAfter.Value)));
        }

        if (reviewBefore != null)
        {
          // Assignees are compared as sets of ids only when both lists exist, so differences in
          // order or repeats do not count as changes.
          if (valueBefore.Assignees != null && valueAfter.Assignees != null)
          {
            List<ReviewAssignee> assigneesBefore = valueBefore.Assignees.ToList();
            List<ReviewAssignee> assigneesAfter = valueAfter.Assignees.ToList();
            var assigneeIdsBefore = new HashSet<Guid>(assigneesBefore.ConvertAll<Guid>(GetAssigneeUserKey));
            if (!assigneeIdsBefore.SetEquals(new HashSet<Guid>(assigneesAfter.ConvertAll<Guid>(GetAssigneeUser))))
            {
              List<string> newAssigneeNames = assigneesAfter.ConvertAll<string>(GetAssigneeUserFullName);
              log.AppendLine(String.Format("Changed assignees to {0}", String.Join(", ", newAssigneeNames)));
              doUpdateUsers = true;
            }
          }

          if (reviewBefore.ModeratorId != modelAfter.ModeratorId)
          {
            // Only a newly set moderator is logged and flags doUpdateUsers, while clearing the
            // moderator logs nothing.
            if (modelAfter.ModeratorId != null)
            {
              log.AppendLine(string.Format("Moderator: {0}",
                GetUserFullName(context.GetDataContext(), modelAfter.ModeratorId.Value)));
              doUpdateUsers = true;
            }
          }
        }

        if (valueAfter.Reviewers != null)
        {
          // After the loop, before holds only the removed reviewers and after holds only the added
          // ones. For before A,B and after B,C, A is logged as removed and C as added.
          // Dictionary.Add throws when a before list repeats a UserId.
          var before = new Dictionary<Guid, string>();
          var after = new Dictionary<Guid, string>();
          if (valueBefore != null && valueBefore.Reviewers != null)
          {
            foreach (Reviewer reviewer in valueBefore.Reviewers)
              before.Add(reviewer.UserId, GetUserFullName(context.GetDataContext(), reviewer.UserId));
          }
          foreach (Reviewer afterValueReviewer in valueAfter.Reviewers)
          {
            if (before.ContainsKey(afterValueReviewer.UserId))
              before.Remove(afterValueReviewer.UserId);
            else
              after.Add(afterValueReviewer.UserId, GetUserFullName(context.GetDataContext(), afterValueReviewer.UserId));
          }

          if (before.Count > 0 || after.Count > 0)
          {
            // Reviewer changes flag doUpdateUsers only for an existing review, so a new review
            // never sets it here.
            if (reviewBefore != null)
              doUpdateUsers = true;
          }

          foreach (string name in before.Values)
            log.AppendLine(String.Format(ResourceDecoder.GetText(-1621922179), name));
          foreach (string name in after.Values)
            log.AppendLine(string.Format("{0} has been added to reviewers", name));
        }

        // Drops the final line break appended by AppendLine, which is two characters on Windows.
        if (log.Length >= 2)
          log.Remove(log.Length - 2, 2);

        return CreateLogEntry(logEntryType, log.ToString(), userId, modelAfter.Id);
      }

      /// <summary>
      /// Stamps the entry's RowInfo with the context's creation time while keeping its Modified and
      /// Version values, and then applies ReviewHelpers.ApplyRowInfo.
      /// </summary>
      private LogEntry CreateLogEntry(LogEntryType type, string message, Guid userId, Guid modelId)
      {
        LogEntry entry = new LogEntry
        {
          Id = Guid.NewGuid(),
          Message = message,
          Type = type,
          UserId = userId,
          ReviewId = modelId
        };
        entry.RowInfo = new RowInfo(context.GetCreationTime(), entry.RowInfo.Modified, entry.RowInfo.Version);
        ReviewHelpers.ApplyRowInfo(context, entry);
        return entry;
      }
      #endregion
    }
}
