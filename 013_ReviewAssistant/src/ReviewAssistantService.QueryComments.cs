/*
 * Builds the comment data a client needs to sync. Project-level comments (those without a
 * ReviewId) are filtered by the filter type's statuses, by the user's roles and by an item cap,
 * while every comment of the given reviews is taken. Both sets then pass through
 * ReviewHelpers.IsVersionAfter. The ids of all matched comments drive chunked queries for
 * positions and replies newer than filter.Version. Changed comments that were not matched, and
 * deleted replies of matched comments, are reported as removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using Devart.Common;
using System.Data.Entity;
using Models = Devart.ReviewAssistant.Models;

sealed partial class ReviewAssistantService : IReviewAssistantHelp, IReviewAssistantService {
  CommentsData QueryComments(ReviewAssistantContext db, UserSession session, DataFilter filter, IList<Guid> projectIds,
    List<Guid> reviewIds, DateTime maxDate) {
    var result = new List<Models.Comment>();
    var excludetIds = new List<Guid>();
    var comm =
      db.Comments.Where(x => !x.IsDeleted && x.ReviewId == null && projectIds.Contains(x.ProjectId)).AsQueryable();
    // With a positive cap, project comments are ordered by row version descending, so the early
    // break below keeps the highest versions. When the review list alone already reaches the cap,
    // stopIteration is set.
    var maxItems = Models.ReviewFilters.GetMaxItems(filter.FilterType);
    var stopIteration = false;
    if (maxItems > 0) {
      comm = comm.OrderByDescending(x => x.RowInfo.Version);
      if (reviewIds.Count >= maxItems)
        stopIteration = true;
    }
    var statuses = Models.CommentFilters.GetStatuses(filter.FilterType);
    if (statuses != null)
      comm = comm.Where(x => statuses.Contains(x.Status));
    foreach (var cc in comm.AsNoTracking()) {

      var s = cc.Status;

      // Once reviews fill the cap, project comments created before maxDate are skipped. They never
      // reach excludetIds, so any that changed are reported as removed.
      if (stopIteration && cc.RowInfo.Created < maxDate)
        continue;

      bool isStateView;
      if (!Models.CommentFilters.IsCommentMatched(filter.FilterType, s, out isStateView))
        continue;

      // For state views, the second check tests the admin, author and assignee roles built for
      // this comment.
      if (isStateView) {
        var roles = ReviewHelpers.BuildCommentRoles(session.GetProjectRole(cc.ProjectId) == ProjectRole.Owner,
          cc.AuthorId == session.UserId,
          cc.AssigneeId.HasValue && cc.AssigneeId.Value == session.UserId, false);
        if (!Models.CommentFilters.IsCommentMatched(filter.FilterType, s, roles))
          continue;
      }

      // The id is kept before the version test, so an unchanged comment still gets its newer
      // positions and replies and is not listed as removed.
      excludetIds.Add(cc.Id);

      if (!ReviewHelpers.IsVersionAfter(cc, filter))
        continue;
      result.Add(ModelMapper.ToCommentModel(cc));
      // With maxItems 50 and VersionSince 10, the loop ends at the 50th result whose version is 10
      // or less.
      if (maxItems > 0 && cc.RowInfo.Version <= (filter.VersionSince??0) && filter.VersionSince.HasValue && result.Count >= maxItems)
        break;
    }
    foreach (var ids in ArrayHelper.GetIdChunks(reviewIds)) {
      var comm2 =
        db.Comments.Where(x=>!x.IsDeleted && x.ReviewId != null && ids.Contains(x.ReviewId.Value))
          .AsNoTracking();
      foreach (var cc in comm2) {
        excludetIds.Add(cc.Id);
        if (!ReviewHelpers.IsVersionAfter(cc, filter))
          continue;
        result.Add(ModelMapper.ToCommentModel(cc));
      }
    }
    var positions = new List<Models.CommentPosition>();
    var replies = new List<Models.Reply>();

    // Ids are queried in chunks from ArrayHelper.GetIdChunks rather than in one Contains over the
    // whole list.
    foreach (var idsPos in ArrayHelper.GetIdChunks(excludetIds)) {
      var pos = db.CommentPositions.Where(x=>idsPos.Contains(x.CommentId));
      // A negative filter.Version applies no version filter, so every position is returned.
      if (filter.Version >= 0)
        pos = pos.Where(x=>x.RowInfo.Version > filter.Version);
      foreach (var p in pos.AsNoTracking()) {
        positions.Add(ModelMapper.ToCommentPositionModel(p));
      }
    }

    foreach (var idsRep in ArrayHelper.GetIdChunks(excludetIds)) {
      var reps = db.Replies.Where(x=>!x.IsDeleted && idsRep.Contains(x.CommentId));
      if (filter.Version >= 0)
        reps = reps.Where(x=>x.RowInfo.Version > filter.Version);

      foreach (var r in reps.AsNoTracking()) {
        replies.Add(ModelMapper.ToReplyModel(r));
      }
    }

    var removedCommentsIDs = new List<Guid>();
    var removedRepliesIDs = new List<Guid>();

    if (filter.Version >= 0) {
       var vComments = db.Comments.Where(x=>x.RowInfo.Version > filter.Version && projectIds.Contains(x.ProjectId))
        .Select(x=>x.Id);
      var cmnts = new HashSet<Guid>(vComments);
      // A comment in these projects that changed after the version but was not matched, whether
      // deleted or filtered out, is reported as removed.
      cmnts.ExceptWith(excludetIds);
      removedCommentsIDs = cmnts.ToList();

      foreach (var idsRem in ArrayHelper.GetIdChunks(excludetIds))
        removedRepliesIDs.AddRange(
          db.Replies.Where(x=>x.RowInfo.Version > filter.Version && x.IsDeleted &&
          idsRem.Contains(x.CommentId)).Select(x=>x.Id));
    }


    return new CommentsData {
      Comments = result.ToArray(),
      Positions = positions.ToArray(),
      Replies = replies.ToArray(),
      RemovedComments = removedCommentsIDs.ToArray(),
      RemovedReplies = removedRepliesIDs.ToArray()
    };
  }
}
