/*
 * Saves a review sent by a client and, from the comments half of the partial class, applies
 * comment positions and gathers notification recipients. ReviewSender.Execute validates the input
 * and opens a context and transaction. It checks the login and loads any stored copy. It then
 * copies the review, its people, repositories and comments onto tracked entities, saves them and
 * ends the transaction. Only when the work reached its end is a notification sent. CommentSender
 * keeps per-instance dictionaries of comments and reviews so that repeated lookups within one
 * operation do not query the database again.
 */
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.ReviewAssistant.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using ProjectSession = Devart.ReviewAssistant.Server.ServerInfo;
using SessionUser = Devart.ReviewAssistant.Server.UserLogin;
using UserRights = Devart.ReviewAssistant.Server.UserProjectRole;
using ReviewSenderSharedContext = Devart.ReviewAssistant.Server.ReviewPermissions;

namespace Devart.ReviewAssistant.Server
{
  sealed partial class ReviewAssistantService : IReviewAssistantService, IReviewAssistantHelp
  {
    #region Nested types

    sealed partial class ReviewSender : HistoryActionHandler
    {
      /// <summary>
      /// Caller-supplied data; Execute writes the generated NumericId, the resolved status and the
      /// extended collections back into it.
      /// </summary>
      private readonly ReviewInfo reviewInfo;
      /// <summary>
      /// Set at the start of each Execute and cleared in its outer finally, so it is only
      /// meaningful while Execute runs.
      /// </summary>
      private ProjectSession _Project;
      private UserRights userRights;


      public ReviewSender(ReviewAssistantService owner, LoginInfo loginInfo, ReviewInfo reviewInfo)
        : base(owner, loginInfo)
      {
        this.reviewInfo = reviewInfo;
      }


      /// <summary>
      /// Returns the same instance passed to the constructor, so after Execute it carries the
      /// values Execute wrote into it.
      /// </summary>
      public ReviewInfo GetReviewInfo()
      {
        return reviewInfo;
      }

      protected override OperationResult Execute()
      {
        #region Data validation

        // Rejects a missing payload before any database work is done.
        if (reviewInfo == null || reviewInfo.Review == null)
          return new OperationResult(OperationResultStatus.ConstraintViolated, Resources.OperationResult_InvalidData, Now);

        #endregion

        try
        {
          using (var context = ReviewAssistantContext.Create())
          {
            // Loaded before the transaction begins; later steps read the data context and the
            // current time through it.
            _Project = ServiceUtils.GetServerInfo(context, Now);

            context.BeginTransaction();
            ReviewInfo storedReviewInfo = null;
            Guid userId = Guid.Empty;
            bool transactionCommitted = false;
            // transactionCommitted becomes true only once every step has succeeded. The finally
            // below commits on true and rolls back on false, including when the catch returns an
            // error.
            try
            {
              Models.Review review = reviewInfo.Review;
              Data.Review storedReview = null;

              SessionUser user;
              // Login is checked against the same data context that later saves the review, so
              // user and rights come from within the open transaction.
              CheckOperationResult(Owner.CheckLogin(_Project.GetDataContext(), LoginInfo, _Project.GetNow(), out user));
              userRights = GetUserRights(user);
              userId = user.Id;
              storedReviewInfo = LoadReview(out storedReview);

              // LoadReview returning null means the review is not stored yet. A new review is
              // forced to Pending and stamped as created now, whatever status the client sent.
              bool isNew = storedReviewInfo == null;
              if (isNew)
              {
                review.Status = ReviewStatus.Pending;
                review.RowInfo.Created = _Project.GetNow();
                storedReview = new Data.Review();
                _Project.GetDataContext().Reviews.Add(storedReview);
              }

              ReviewSenderSharedContext reviewSenderContext = CreateReviewSenderSharedContext(user, storedReviewInfo, userRights);

              bool isRefreshIteration;
              ReviewerStatus? reviewerVote;

              // Produces the reviewer vote and the refresh-iteration flag used by UpdateReviewers
              // and by the status decision below.
              ApplyStatusChange(userRights, storedReviewInfo, reviewSenderContext, out reviewerVote, out isRefreshIteration);

              // Save main review info.
              EntityAdapter.CopyBack(storedReview, review);
              // Runs after CopyBack so that the row info stamped here is not overwritten by the
              // client's values.
              ServiceUtils.ResolveAndSetRowInfo(_Project, storedReview);
              UpdateAssignees(storedReview, reviewSenderContext);
              UpdateReviewers(storedReview, reviewSenderContext, reviewerVote, isRefreshIteration);
              UpdateWatchersAndReviewersOnNewReview(storedReview, reviewSenderContext);
              SaveRepositories(storedReview);

              // SetReviewStatus runs after assignees and reviewers have been updated, so it sees
              // the new participant state. On a refresh iteration the status from
              // ApplyStatusChange is kept.
              if (!isRefreshIteration)
                review.Status = SetReviewStatus(storedReview);
              
              // Written after CopyBack, so the stored status always matches the status decided
              // above rather than whatever CopyBack copied.
              storedReview.Status = review.Status;

              SaveComments(storedReviewInfo, reviewSenderContext);

              // Update the code review ID if new.
              if (isNew || storedReview.NumericId < 0)
                storedReview.NumericId = ServiceUtils.GenerateRevision();

              // Until this call nothing is written, and any exception before it leads to a
              // rollback in the finally.
              _Project.GetDataContext().SaveChanges();
              // Only a new review needs its generated number copied back. For an existing review
              // with a negative number the stored value is regenerated but not copied to the
              // caller's review.
              if (isNew)
                this.reviewInfo.Review.NumericId = storedReview.NumericId;

              ServiceUtils.SetExtendedCollections(reviewInfo, storedReview);

              transactionCommitted = true;
              if (transactionCommitted)
                UpdateUserLastActivity(context, userId);
              return new OperationResult(OperationResultStatus.Ok, Now);
            }
            catch (Exception ex)
            {
              return ServiceUtils.HandleError(context, Resources.OperationResult_Exception, ex, Now);
            }
            finally
            {
              // Commit or rollback transaction.
              context.EndTransaction(transactionCommitted);
              if (transactionCommitted)
              {
                try
                {
                  // Runs after the transaction has ended, so a failure here cannot undo the saved
                  // review.
                  SendNotification(storedReviewInfo, userId);
                }
                catch (Exception)
                {
                  // The review is already committed; a notification that cannot be queued does not change the result.
                }
              }
            }
          }
        }
        catch (Exception ex)
        {
          // Reached when creating the context or loading server info fails, before any transaction
          // exists, so no context is passed.
          return ServiceUtils.HandleError(null, Resources.OperationResult_Exception, ex, Now);
        }
        finally
        {
          _Project = null;
        }
      }
    }

    sealed partial class CommentSender : HistoryActionHandler
    {
      /// <summary>
      /// Merges client comment positions into the store. Input is keyed by (CommentId, Revision),
      /// so duplicate keys keep the last one. An update is written only when the client copy is
      /// strictly newer and differs in more than row info. The first missing comment or permission
      /// failure returns immediately.
      /// </summary>
      private OperationResult ApplyCommentPositions(ProjectSession session, SessionUser user)
      {
        if (commentsData.Positions == null || commentsData.Positions.Length == 0)
          return OperationResult.Ok;

        Dictionary<Tuple<Guid, string>, Models.CommentPosition> commentPositionDictionary = new Dictionary<Tuple<Guid, string>, Models.CommentPosition>();
        foreach (Models.CommentPosition modelPosition in commentsData.Positions)
          commentPositionDictionary[Tuple.Create(modelPosition.CommentId, modelPosition.Revision)] = modelPosition;

        // Collect existing comment positions
        ReviewAssistantContext context = session.GetDataContext();
        // Stored positions are fetched for all affected comments in one query instead of one query
        // per position.
        List<Guid> commentIds = commentPositionDictionary.Select(pair => pair.Key.Item1).Distinct().ToList();
        DbSet<Data.CommentPosition> positions = context.CommentPositions;
        List<Data.CommentPosition> storedPositions = positions.Where(position => commentIds.Contains(position.CommentId)).ToList();

        Dictionary<Tuple<Guid, string>, Data.CommentPosition> storedPositionsDictionary = new Dictionary<Tuple<Guid, string>, Data.CommentPosition>();
        foreach (Data.CommentPosition storedPosition in storedPositions)
          storedPositionsDictionary[Tuple.Create(storedPosition.CommentId, storedPosition.Revision)] = storedPosition;

        // Compare comments
        foreach (var modelPositionPair in commentPositionDictionary)
        {
          var positionKey = modelPositionPair.Key;
          var modelPosition = modelPositionPair.Value;
          // Served from the comments cache filled by PrepareReviewObjectsDictionaries when it
          // holds the id.
          Data.Comment storedComment = GetCommentById(context, modelPosition.CommentId);
          if (storedComment == null)
            return new OperationResult(OperationResultStatus.DataNotFound, Resources.OperationResult_CommentNotFound, Now);

          // Permission is checked against the project of the stored comment, not a project id from
          // the client.
          if (!ProjectAccessHelper.CanModifyComments(user.GetProjectPermissions(storedComment.ProjectId)))
            return new OperationResult(OperationResultStatus.AccessDenied, Resources.OperationResult_UserHasInsufficientPermissions, Now);

          Data.CommentPosition storedPosition;
          storedPositionsDictionary.TryGetValue(positionKey, out storedPosition);

          if (storedPosition == null)
          {
            storedPosition = new Data.CommentPosition();
            modelPosition.RowInfo.Created = Now;
            context.CommentPositions.Add(storedPosition);
          }
          else
          {
            // Equal timestamps count as not newer. A stored Modified of 10:00 and a client
            // Modified of 10:00 skip the update.
            bool modelIsNewer = modelPosition.RowInfo.Modified > storedPosition.RowInfo.Modified;
            if (!modelIsNewer)
              continue;

            Models.CommentPosition storedModelPosition = EntityAdapter.CopySimpleInfoBack(storedPosition);
            // Row info is copied from the client copy before comparing, so the comparison ignores
            // timestamps and detects changes only in the position data.
            storedModelPosition.RowInfo.Assign(modelPosition.RowInfo);
            if (storedModelPosition.MemberwiseEquals(modelPosition))
              continue;
          }

          EntityAdapter.CopyBack(storedPosition, modelPosition);
          ServiceUtils.ResolveAndSetRowInfo(session, storedPosition);
          // Replaces the owning comment's row info with a new history value, so a changed position
          // also marks its comment as modified.
          storedComment.RowInfo = new Data.RowInfo(storedComment.RowInfo, session.GetHistoryValue());
        }

        return OperationResult.Ok;
      }

      /// <summary>
      /// Adds recipients for one comment event. Opted-in project members come first, then the
      /// authors and assignees of both the incoming and stored comment, then the review's
      /// moderator, assignees, reviewers and watchers. projectId is read from storedComment when
      /// comment is null, so at least one of them must be non-null.
      /// </summary>
      void PrepareNotification(Models.Comment comment, Data.Comment storedComment, NotificationLog notificationLog, NotificationEventType eventType, Data.Review storedReview)
      {
        Guid projectId = (comment != null) ? comment.ProjectId : storedComment.ProjectId;

        if (eventType.IsCommentEvent())
        {
          notificationLog.AddProjectMembersWithPredicate(eventType, projectId, u => u.NotificationPreferences.NotifyComments == NotificationLevel.AllEvents);
        }
        else if (eventType.IsReplyEvent())
        {
          notificationLog.AddProjectMembersWithPredicate(eventType, projectId, u => u.NotificationPreferences.NotifyReplies == NotificationLevel.AllEvents);
        }
        if (comment != null)
        {
          if (comment.AssigneeId != null)
          {
            notificationLog.AddMemberForId(comment.AssigneeId.Value, eventType);
          }
          notificationLog.AddMemberForId(comment.AuthorId, eventType);
        }
        if (storedComment != null)
        {
          if (storedComment.AssigneeId != null)
          {
            notificationLog.AddMemberForId(storedComment.AssigneeId.Value, eventType);
          }
          notificationLog.AddMemberForId(storedComment.AuthorId, eventType);
        }

        if (storedReview != null)
        {
          if (storedReview.ModeratorId != null)
          {
            notificationLog.AddMemberForId(storedReview.ModeratorId.Value, eventType);
          }
          foreach (Data.ReviewAssignee assignee in storedReview.Assignees)
          {
            notificationLog.AddMemberForId(assignee.UserId, eventType);
          }
          foreach (Data.Reviewer reviewer in storedReview.Reviewers)
          {
            notificationLog.AddMemberForId(reviewer.UserId, eventType);
          }
          foreach (Data.Watcher watcher in storedReview.Watchers)
          {
            notificationLog.AddMemberForId(watcher.UserId, eventType);
          }
        }
      }

      void PrepareReviewObjectsDictionaries(ReviewAssistantContext context)
      {
        // Comment ids come from three places: comments themselves, replies through their
        // CommentId, and positions through their CommentId. The set removes repeats.
        HashSet<Guid> idsToPrefetch = new HashSet<Guid>();
        if (commentsData.Comments != null)
          idsToPrefetch.UnionWith(commentsData.Comments.Select(c => c.Id));
        if (commentsData.Replies != null)
          idsToPrefetch.UnionWith(commentsData.Replies.Select(r => r.CommentId));
        if (commentsData.Positions != null)
          idsToPrefetch.UnionWith(commentsData.Positions.Select(p => p.CommentId));

        List<Guid> reviewIdsToPrefetch = idsToPrefetch.ToList();
        // Sorting gives the id list a stable order for the Contains query built from it.
        reviewIdsToPrefetch.Sort();


        // Ids with no stored comment are not added here, so GetCommentById queries them again
        // individually.
        foreach (var comment in context.Comments.Where(c => reviewIdsToPrefetch.Contains(c.Id)).ToList())
          comments[comment.Id] = comment;
      }

      /// <summary>
      /// Caches a miss as null too, so an unknown id is queried at most once per instance.
      /// </summary>
      Data.Comment GetCommentById(ReviewAssistantContext context, Guid commentId)
      {
        Data.Comment comment;
        if (!comments.TryGetValue(commentId, out comment))
        {
          comment = context.Comments.Where(c => c.Id == commentId).FirstOrDefault();
          comments[commentId] = comment;
        }

        return comment;
      }

      Data.Review GetReviewById(ReviewAssistantContext context, Guid reviewId)
      {
        Data.Review review;
        if (!reviews.TryGetValue(reviewId, out review))
        {
          // Assignees and Reviewers are loaded eagerly with the review and are then reused from
          // the reviews cache.
          review = context.Reviews.Include(r => r.Assignees).Include(r => r.Reviewers).Where(r => r.Id == reviewId).FirstOrDefault();
          reviews[reviewId] = review;
        }

        return review;
      }
    }

    sealed partial class HierarchyDataReciever
    {
    }

    #endregion
  }
}
