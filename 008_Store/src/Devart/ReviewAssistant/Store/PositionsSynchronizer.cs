/*
 * Keeps comment positions that have not been sent yet in a local unsavedPositions map, apart from
 * the positions stored in the storage's current data. Storage events drive the flow. When a
 * comment, or a review owning comments, is added or changed and has unsaved positions, those
 * positions are sent through the sync service. On success they are merged into the stored
 * positions and dropped from the local map. Removals purge both maps. Queries combine both
 * sources, flag the unsaved entries, and sort each comment's list with PositionComparison.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Devart.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
	public class PositionsSynchronizer
	{
		private readonly SyncService syncService;
		private CommentPositions unsavedPositions;

		internal PositionsSynchronizer(SyncService syncService)
		{
			this.syncService = syncService;
			unsavedPositions = new CommentPositions();

			Storage.Comments.Changed.AddHandler<PositionsSynchronizer>(this, SyncComments);
			Storage.Reviews.Changed.AddHandler<PositionsSynchronizer>(this, SyncReviews);

			Storage.AddDataChangedHandler(SyncState);
		}

		private CommentPositions ExistingPositions
		{
			get { return Storage.GetCurrentData().Positions; }
		}

		private Storage Storage
		{
			get { return syncService.GetStorage(); }
		}

		/// <summary>
		/// Reads only the stored positions; unsaved ones are not included.
		/// </summary>
		public List<CommentPosition> GetCommentPositions(Guid commentId)
		{
			List<CommentPosition> result = new List<CommentPosition>();
			foreach (var kvp in ExistingPositions)
				foreach (CommentPosition pos in kvp.Value)
				{
					if (pos.CommentId == commentId)
						result.Add(pos);
				}

			return result;
		}

		public CommentPositions GetCommentsWithPositions(Repository repository, string relativePath, string revision)
		{
			return GetCommentsWithPosition(revision, (p) => FilterPosition(p, repository, relativePath, revision));
		}

		public string GetFilePathByComment(Guid commentId)
		{
			CommentPosition position;
			return GetFilePathByComment(commentId, out position);
		}

		/// <summary>
		/// Positions come sorted for an empty revision, so ones without a revision lead, then
		/// newest first. The first position whose absolute path exists wins, and each relative path
		/// is tried once. If none exists, the first position's path is returned anyway. The method
		/// returns null and a null position when the comment has no positions.
		/// </summary>
		public string GetFilePathByComment(Guid commentId, out CommentPosition position)
		{
			List<CommentPosition> positions;
			if (GetCommentsWithPosition(String.Empty, p => p.CommentId == commentId).TryGetValue(commentId, out positions) &&
				positions.Count > 0)
			{
				var reps = new HashSet<string>();

				foreach (var pos in positions)
				{
					if (!reps.Contains(pos.RelativePath))
					{
						var path = ConvertPosition(pos);
						if (File.Exists(path))
						{
							position = pos;
							return path;
						}
						reps.Add(pos.RelativePath);
					}
				}

				position = positions[0];
				return ConvertPosition(position);
			}

			position = null;
			return null;
		}

		/// <summary>
		/// Each position is merged into the comment's unsaved list by revision, or starts a new
		/// list. Nothing is sent until a comment or review change reaches SendCommentPositions.
		/// </summary>
		public void SetCommentPositions(List<CommentPosition> commentPositions)
		{
			foreach (var pos in commentPositions)
			{
				List<CommentPosition> comPos = new List<CommentPosition>();
				List<CommentPosition> list = new List<CommentPosition> { pos };

				if (unsavedPositions.TryGetValue(pos.CommentId, out comPos))
					MergePositions(comPos, list);
				else
					unsavedPositions.Add(pos.CommentId, list);
			}
		}

		private string ConvertPosition(CommentPosition position)
		{
			if (position.Repository != null)
				return PathHelper.GetAbsolutePath(position.Repository.WorkingDirectory, position.RelativePath);

			return position.RelativePath;
		}

		/// <summary>
		/// Requires a position whose repository has the same Id and whose path is equal. The
		/// revision is compared with the owning comment's Revision, and an empty revision accepts
		/// any.
		/// </summary>
		private bool FilterPosition(CommentPosition position, Repository repository, string relativePath, string revision)
		{
			if (position == null || position.Repository == null ||
				position.Repository.Id != repository.Id)
				return false;

			return
				PathHelper.PathsAreEqual(position.RelativePath, relativePath) &&
				(String.IsNullOrEmpty(revision) || position.Comment.Revision == revision);
		}

		/// <summary>
		/// Unsaved positions of existing comments are collected first and flagged true. Stored
		/// positions are then appended to the same per-comment list and flagged false. Comments
		/// with no matching position are left out of the result.
		/// </summary>
		private CommentPositions GetCommentsWithPosition(string revision, Predicate<CommentPosition> filter)
		{
			Dictionary<Guid, List<Tuple<bool, CommentPosition>>> tmp = new Dictionary<Guid, List<Tuple<bool, CommentPosition>>>();
			foreach (var kvp in NotEmptyPositions)
			{
				var poss = new List<Tuple<bool, CommentPosition>>();
				foreach (var pos in kvp.Value)
				{
					if (filter(pos))
						poss.Add(new Tuple<bool, CommentPosition>(true, pos));
				}
				if (poss.Count > 0)
					tmp.Add(kvp.Key, poss);
			}

			foreach (var kvp in ExistingPositions)
			{
				List<Tuple<bool, CommentPosition>> poss;
				var found = tmp.TryGetValue(kvp.Key, out poss);
				if (!found)
					poss = new List<Tuple<bool, CommentPosition>>();

				foreach (var pos in kvp.Value)
				{
					if (filter(pos))
						poss.Add(new Tuple<bool, CommentPosition>(false, pos));
				}

				if (!found && poss.Count > 0)
					tmp.Add(kvp.Key, poss);
			}

			CommentPositions result = new CommentPositions();
			foreach (var kvp in tmp)
			{
				kvp.Value.Sort(new PositionComparison(revision));
				result.Add(kvp.Key, kvp.Value.ConvertAll(p => p.Item2));
			}

			return result;
		}

		/// <summary>
		/// Runs on each storage data change. It points every stored position's Context at the
		/// storage and drops unsaved entries whose comment no longer exists. Removal happens in a
		/// second loop because the map cannot change while its keys are being enumerated.
		/// </summary>
		private void SyncState(object sender, EventArgs args)
		{
			if (Storage.IsEmpty)
				return;

			foreach (var positions in ExistingPositions.Values)
			{
				foreach (var pos in positions)
				{
					pos.Context = Storage;
				}
			}

			HashSet<Guid> removed = new HashSet<Guid>();
			foreach (var id in unsavedPositions.Keys)
			{
				if (Storage.GetCurrentData().Comments.GetItemById(id) == null)
					removed.Add(id);
			}

			foreach (var id in removed)
			{
				unsavedPositions.Remove(id);
			}
		}

		private void SyncComments(object sender, ItemChangesEventArgs<Comment> args)
		{
			foreach (var remove in args.GetChanges(ItemChangeType.Removed))
			{
				unsavedPositions.Remove(remove.Item.Id);
				Storage.GetCurrentData().Positions.Remove(remove.Item.Id);
			}

			// Only added or changed comments that still have unsaved positions are sent.
			HashSet<Guid> process = new HashSet<Guid>();
			foreach (var change in args.GetChanges(ItemChangeType.Changed, ItemChangeType.Added))
			{
				if (unsavedPositions.ContainsKey(change.Item.Id))
					process.Add(change.Item.Id);
			}
			SendCommentPositions(process);
		}

		private List<Guid> FindCommentsByReviews(HashSet<Guid> reviewIds)
		{
			List<Guid> result = new List<Guid>();
			foreach (var comment in Storage.GetCurrentData().Comments)
			{
				if (comment.ReviewId.HasValue)
				{
					Guid id = comment.ReviewId.Value;
					if (reviewIds.Contains(id))
						result.Add(comment.Id);
				}
			}

			return result;
		}

		/// <summary>
		/// A removed review purges both maps for the comments that carry its ReviewId in the
		/// current data. An added or changed review sends the unsaved positions of its comments.
		/// </summary>
		private void SyncReviews(object sender, ItemChangesEventArgs<Review> args)
		{
			HashSet<Guid> removed = new HashSet<Guid>();
			foreach (var remove in args.GetChanges(ItemChangeType.Removed))
			{
				removed.Add(remove.Item.Id);
			}

			foreach (var removeComment in FindCommentsByReviews(removed))
			{
				unsavedPositions.Remove(removeComment);
				Storage.GetCurrentData().Positions.Remove(removeComment);
			}

			HashSet<Guid> process = new HashSet<Guid>();
			foreach (var change in args.GetChanges(ItemChangeType.Changed, ItemChangeType.Added))
			{
				process.Add(change.Item.Id);
			}

			HashSet<Guid> newRemovedComments = new HashSet<Guid>();
			foreach (var comid in FindCommentsByReviews(process))
			{
				if (unsavedPositions.ContainsKey(comid))
					newRemovedComments.Add(comid);
			}
			SendCommentPositions(newRemovedComments);
		}

		/// <summary>
		/// Lazily yields unsaved entries whose comment still exists in the current data.
		/// </summary>
		private IEnumerable<KeyValuePair<Guid, List<CommentPosition>>> NotEmptyPositions
		{
			get
			{
				foreach (var kvp in unsavedPositions)
				{
					if (Storage.GetCurrentData().Comments.GetItemById(kvp.Key) != null)
						yield return kvp;
				}
			}
		}

		private OperationResult SendCommentPositions(HashSet<Guid> commentIds)
		{
			// The result stays CommunicationError if the service callback never assigns it, and
			// the positions then remain unsaved.
			OperationResult result = new OperationResult(OperationResultStatus.CommunicationError);

			List<CommentPosition> positions = new List<CommentPosition>();
			foreach (var id in commentIds)
			{
				List<CommentPosition> list;
				if (unsavedPositions.TryGetValue(id, out list))
					positions.AddRange(list);
			}
			if (positions.Count == 0)
				return OperationResult.Ok;

			// While a sync is running, nothing is sent but Ok is returned. The positions remain in
			// unsavedPositions until a later change sends them.
			if (syncService.IsSyncing())
				return OperationResult.Ok;

			try
			{
				syncService.CallService((s, l) => (result = SendComments(s, l, positions.ToArray())));
			}
			catch
			{
				result = new OperationResult(OperationResultStatus.CommunicationError);
			}

			// Only on success do positions move into the stored map, merging with any positions
			// the comment already has.
			if (result.IsOk)
			{
				foreach (var cid in commentIds)
				{
					List<CommentPosition> list;
					if (unsavedPositions.TryGetValue(cid, out list))
					{
						List<CommentPosition> list2;
						if (ExistingPositions.TryGetValue(cid, out list2))
							MergePositions(list2, list);
						else
							ExistingPositions.Add(cid, list);

						unsavedPositions.Remove(cid);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Matches positions by revision, with null read as empty. The existing list must hold at
		/// most one position per revision, or Dictionary.Add throws. A new position with an unseen
		/// revision is appended; because the index is not updated, two new positions sharing an
		/// unseen revision are both appended. For an empty revision the newer Modified wins. For a
		/// non-empty revision the new position replaces only when it is not newer. For example,
		/// existing at T2 and new at T1 &lt; T2 gives shouldReplace false, which equals
		/// IsNullOrEmpty false, so the new position replaces the existing one.
		/// </summary>
		private void MergePositions(List<CommentPosition> existPositions, List<CommentPosition> newPositions)
		{
			Dictionary<string, int> indexesByRevision = new Dictionary<string, int>();
			for(int i = 0; i < existPositions.Count; i++)
				indexesByRevision.Add(existPositions[i].Revision ?? string.Empty, i);
			foreach (var pos in newPositions)
			{
				int existIndex;
				if (!indexesByRevision.TryGetValue(pos.Revision ?? string.Empty, out existIndex))
					existPositions.Add(pos);
				else
				{
					bool shouldReplace = pos.RowInfo.Modified > existPositions[existIndex].RowInfo.Modified;
					if (String.IsNullOrEmpty(pos.Revision) == shouldReplace)
						existPositions[existIndex] = pos;
				}
			}
		}

		/// <summary>
		/// The receive map returned by the service is discarded.
		/// </summary>
		private OperationResult SendComments(IReviewAssistantService service, LoginInfo loginInfo, CommentPosition[] positions)
		{
			CommentsData commentsData = new CommentsData() { Positions = positions };
			Dictionary<Guid, int> receiveMap;
			return service.SendComments(loginInfo, commentsData, out receiveMap);
		}
	}
}
