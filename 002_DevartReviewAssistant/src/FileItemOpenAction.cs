/*
 * Base for actions that open a file from a review. It turns the selected file item view models
 * into an operation over a range of review editions, then works out the version-control revision
 * ids that bound that range. The right side is the last revision of the range's last edition. The
 * left side is a base revision, a parent revision, or the previous edition's last revision. For
 * multi-edition ranges it is a revision found by walking the branch graph. Null from these helpers
 * means a version-control call failed; an empty string means no revision was found.
 */
using Devart.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.VersionControl;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Devart.ReviewAssistant
{
  internal abstract partial class FileItemOpenAction : RevisionActionBase
  {
    protected FileItemOpenAction()
    {
    }

    protected abstract bool CanOpen(RevisionRangeOperationInfo operationInfo);

    /// <summary>
    /// Returns null when nothing new is selected or when the derived CanOpen rejects the range. The
    /// first slot of inputData must hold the list of file item view models.
    /// </summary>
    protected sealed override RevisionActionBase.OperationInfo GetOperationInfo(object[] inputData)
    {
      if (inputData == null)
        throw new ArgumentNullException("inputData");

      Change<FileItemViewModel> change = FileItemViewModel.GetViewModelsChange((List<FileItemViewModel>)inputData[0]);
      if (change == null || change.New == null)
        return null;

      FileItemViewModel newFileItemViewModel = change.New;
      FileItemViewModel oldFileItemViewModel = change.Old;
      ReviewRepositoryViewModel reviewRepositoryViewModel = newFileItemViewModel.ReviewRepositoryViewModel;
      ReviewRepository reviewRepository = reviewRepositoryViewModel.Editable;
      string oldRelativePath = newFileItemViewModel.OldRelativePath;
      // The old path comes from the paired old item when there is one. With no old item and
      // shelvesets in use it is cleared; otherwise the new item's recorded old path is kept.
      if (oldFileItemViewModel != null)
        oldRelativePath = oldFileItemViewModel.RelativePath;
      else if (reviewRepositoryViewModel.UseShelvesets)
        oldRelativePath = null;
      RevisionRangeOperationInfo operationInfo = new RevisionRangeOperationInfo(
        reviewRepositoryViewModel.Editable.Repository,
        reviewRepositoryViewModel.Review.Editable,
        reviewRepository,
        null,
        newFileItemViewModel.RelativePath,
        oldRelativePath,
        reviewRepositoryViewModel.LeftPosition,
        reviewRepositoryViewModel.RightPosition);
      if (CanOpen(operationInfo))
        return operationInfo;
      else
        return null;
    }

    protected string GetRightRevisionId(RevisionRangeOperationInfo operationInfo)
    {
      // RightPosition is an exclusive end, so RightPosition 3 reads edition 2. A missing last
      // revision yields an empty string.
      ReviewEdition edition = operationInfo.ReviewRepository.GetEdition(operationInfo.RightPosition - 1);
      return (edition.Revisions.LastRevision ?? string.Empty);
    }

    protected string GetLeftRevisionId(RevisionRangeOperationInfo operationInfo, bool isSingle)
    {
      string res = null;

      // A single edition starting at position 0 is compared against the first edition's base
      // revision. When no base was stored, the connection is asked for the parent of the first
      // revision.
      if (operationInfo.LeftPosition == 0 && isSingle) // baseId
      {
        ReviewEdition firstEdition = operationInfo.ReviewRepository.GetEdition(0);
        res = firstEdition.BaseRevision;
        if (string.IsNullOrEmpty(res) && !string.IsNullOrEmpty(firstEdition.Revisions.FirstRevision) && operationInfo.VCConnection != null)
        {
          VCOperationResult<string> parentRevision = operationInfo.VCConnection.GetParentRevisionId(firstEdition.Revisions.FirstRevision);
          if (parentRevision.ResultType != VCOperationResultType.Success)
            return null;
          res = parentRevision.Value;
        }
      }
      else
      {
        if (!isSingle)
        {
          List<ReviewEdition> editions = new List<ReviewEdition>();
          for (int i = operationInfo.LeftPosition; i < operationInfo.RightPosition; i++)
            editions.Add(operationInfo.ReviewRepository.GetEdition(i));

          // Multi-edition ranges look for a left revision on the branch graph; null from that call
          // means a connection failure and is passed on.
          res = GetLeftRevisionIdByBranch(operationInfo, editions);
          if (res == null)
            return null;
        }

        // Otherwise the left side is the last revision of the edition just before the range; for
        // LeftPosition 2 that is edition 1.
        if (string.IsNullOrEmpty(res) && operationInfo.LeftPosition > 0)
          res = operationInfo.ReviewRepository.GetEdition(operationInfo.LeftPosition - 1).Revisions.LastRevision;
      }

      return (res ?? string.Empty);
    }

    protected sealed class RevisionRangeOperationInfo : OperationInfo
    {
      private int leftPosition;
      private int rightPosition;

      public RevisionRangeOperationInfo(Repository repository, Models.Review review, ReviewRepository reviewRepository, Comment comment, string file, string oldFile, int leftPosition, int rightPosition)
        : base(repository, review, reviewRepository, comment, file, oldFile)
      {
        LeftPosition = leftPosition;
        RightPosition = rightPosition;
      }

      public int LeftPosition
      {
        get { return leftPosition; }
        private set { leftPosition = value; }
      }

      public int RightPosition
      {
        get { return rightPosition; }
        private set { rightPosition = value; }
      }
    }

    #region Private methods

    /// <summary>
    /// Merges two revision lists by Id. First-list revisions are kept in order and second-list
    /// revisions with new Ids are appended. For a shared Id, the second copy's parent and child
    /// links are added to the first copy. An empty first list returns the second unchanged, and
    /// duplicate Ids within the first list make Dictionary.Add throw.
    /// </summary>
    private VCRevision[] ConcatenateRevisions(VCRevision[] firstRevisions, VCRevision[] secondRevisions)
    {
      if (firstRevisions.Length == 0)
        return secondRevisions;

      List<VCRevision> list = new List<VCRevision>();
      Dictionary<string, VCRevision> firstDictionary = new Dictionary<string, VCRevision>();
      foreach (VCRevision revision in firstRevisions)
      {
        list.Add(revision);
        firstDictionary.Add(revision.Id, revision);
      }

      foreach (VCRevision curRevision in secondRevisions)
      {
        VCRevision firstRevision;
        if (firstDictionary.TryGetValue(curRevision.Id, out firstRevision))
        {
          foreach (VCRevision parent in curRevision.Parents)
            if (!firstRevision.Parents.Contains(parent))
            {
              VCRevision value;
              firstDictionary.TryGetValue(parent.Id, out value);
              firstRevision.Parents.Add(value ?? parent);
            }

          foreach (VCRevision child in curRevision.Children)
            if (!firstRevision.Children.Contains(child))
            {
              VCRevision value;
              firstDictionary.TryGetValue(child.Id, out value);
              firstRevision.Children.Add(value ?? child);
            }
        }
        else
          list.Add(curRevision);
      }

      return list.ToArray();
    }

    /// <summary>
    /// Returns the newest revision that is an ancestor of the tip and changed the file. It must not
    /// be an ancestor of the base, a review revision, or below one; with no match the base is
    /// returned. For example, if review revision R2 merges R1 and an outside commit S whose parent
    /// is the base, S carries only Target and is returned when it touched the file.
    /// </summary>
    private string GetLeftRevisionIdByBranch(RevisionRangeOperationInfo operationInfo, List<ReviewEdition> editions)
    {
      string baseRevisionId;
      string relativeFile = operationInfo.RelativePath;
      HashSet<string> revisionIds;
      string tipId;
      Dictionary<string, RevisionFlags> revisionFlags;
      Action<VCRevision, RevisionFlags> markAncestors;
      Action<VCRevision, bool> markDescendants;

      baseRevisionId = string.Empty;
      if (editions == null || editions.Count == 0)
      {
        return baseRevisionId;
      }

      revisionIds = new HashSet<string>();
      foreach (ReviewEdition edition in editions)
      {
        foreach (string revId in edition.Revisions.RevisionIds)
        {
          revisionIds.Add(revId);
        }
      }
      {
        tipId = editions[editions.Count - 1].Revisions.LastRevision;
        baseRevisionId = editions[0].BaseRevision;
        // No graph walk is possible without a file, review revisions, a connection or a base id,
        // or when the repository type keeps a flat history, so the base id is used.
        if (string.IsNullOrEmpty(relativeFile) || revisionIds.Count == 0 || operationInfo.VCConnection == null || string.IsNullOrEmpty(baseRevisionId) || VCConnectionHelper.HasFlatRevisionList(operationInfo.VCConnection.RepositoryInfo.Type))
        {
          return baseRevisionId;
        }
        relativeFile = relativeFile.ToLowerInvariant();
        {
          //we need base revision too
          var revisionFilter = new VCRevisionsFilter(string.Empty, tipId, Math.Max(100, revisionIds.Count * 2));
          {
            // The first request stops at the tip, with a limit of at least 100 or twice the
            // review's revision count; for example, 30 ids give 100 and 80 give 160.
            var returned = operationInfo.VCConnection.GetRevisions(revisionFilter);
            if (returned.ResultType != VCOperationResultType.Success)
            {
              return null;
            }
            var revisions = returned.Value;
            // Every review revision plus the base must be present. If the limited fetch missed
            // any, the full base-to-tip history is fetched and merged in.
            if (revisions.Count(r => revisionIds.Contains(r.Id) || r.Id == baseRevisionId) != revisionIds.Count + 1)
            {
              revisionFilter = new VCRevisionsFilter(baseRevisionId, tipId, 0);
              returned = operationInfo.VCConnection.GetRevisions(revisionFilter);
              if (returned.ResultType != VCOperationResultType.Success)
                return null;

              revisions = ConcatenateRevisions(revisions, returned.Value);
            }

            revisionFlags = new Dictionary<string, RevisionFlags>();
            VCRevision baseVcRevision = revisions.FirstOrDefault(r => r.Id == baseRevisionId);
            bool containsBaseRevInRevisions = (baseVcRevision != null);
            // A base outside the fetched list gets a placeholder node, and every parentless
            // revision is hung under it, so the graph has a single root.
            if (!containsBaseRevInRevisions)
            {
              baseVcRevision = new VCRevision(baseRevisionId);
              revisionFlags[baseVcRevision.Id] = RevisionFlags.None;
            }
            VCRevision tipVcRevision = null;
            foreach (VCRevision revision in revisions)
            {
              if (revision.Parents.Count == 0)
              {
                if (!containsBaseRevInRevisions)
                {
                  revision.Parents.Add(baseVcRevision);
                  baseVcRevision.Children.Add(revision);
                }
              }
              if (revision.Id == tipId)
              {
                tipVcRevision = revision;
              }
              revisionFlags[revision.Id] = (revisionIds.Contains(revision.Id)) ? RevisionFlags.Creative : RevisionFlags.None;
            }

            // Without the tip in the fetched history the walk cannot start, so the base id is
            // returned.
            if (tipVcRevision == null)
            {
              return baseRevisionId;
            }

            // update flags
            markAncestors = null;
            // Sets a flag on a revision and all its ancestors, stopping where the flag is already
            // set, so shared ancestors are visited once per flag.
            markAncestors = new Action<VCRevision, RevisionFlags>((revision, flag) =>
            {
              RevisionFlags oldFlags = revisionFlags[revision.Id];
              if ((oldFlags & flag) == flag)
                return;
              revisionFlags[revision.Id] = oldFlags | flag;
              foreach (VCRevision parent in revision.Parents)
              {
                markAncestors(parent, flag);
              }
            });
            markAncestors(tipVcRevision, RevisionFlags.Target);
            markAncestors(baseVcRevision, RevisionFlags.Base);

            HashSet<string> visitedIds = new HashSet<string>();
            markDescendants = null;
            // Walks down from the base and marks every review revision and everything below it as
            // CreativeDescendant. A revision already seen is walked again only when it is reached
            // after a review revision.
            markDescendants = new Action<VCRevision, bool>((revision, afterCreative) =>
            {
              if ((revisionFlags[revision.Id] & RevisionFlags.CreativeDescendant) != 0 || (visitedIds.Contains(revision.Id) && !afterCreative))
                return;
              visitedIds.Add(revision.Id);
              bool isAfterCreative = afterCreative || revisionIds.Contains(revision.Id);
              if (isAfterCreative)
                revisionFlags[revision.Id] |= RevisionFlags.CreativeDescendant;
              foreach (VCRevision child in revision.Children)
              {
                markDescendants(child, isAfterCreative);
              }
            });
            markDescendants(baseVcRevision, false);
            // Clears Base and CreativeDescendant from the base itself, keeping only its Creative
            // and Target bits.
            revisionFlags[baseRevisionId] &= RevisionFlags.Creative | RevisionFlags.Target;

            // Candidates carry exactly the Target flag and are sorted newest first by date.
            List<string> revisionIdList = revisions.Where(r =>
            {
              var res = revisionFlags[r.Id] == RevisionFlags.Target;
              return res;
            }).OrderByDescending(r => r.DateTime).ToList().ConvertAll(r => r.Id);
            while (revisionIdList.Count > 0)
            {
              // Ids are taken 25 at a time. Any failing changes request, batched or per id, makes
              // the method return null.
              int count = Math.Min(revisionIdList.Count, 25);
              string[] id25List = new string[count];
              revisionIdList.CopyTo(0, id25List, 0, count);
              revisionIdList.RemoveRange(0, count);

              var changesReturned = operationInfo.VCConnection.GetChanges(id25List);
              if (changesReturned.ResultType != VCOperationResultType.Success)
                return null;

              foreach (string id in id25List)
              {
                // Each id is checked on its own, in date order, so the first revision whose
                // changes include the file is the one returned.
                var changesR = operationInfo.VCConnection.GetChanges(new string[] { id });
                if (changesR.ResultType != VCOperationResultType.Success)
                  return null;
                foreach (VCRevisionChange change in changesR.Value)
                {
                  if (change.RelativeFilePath.ToLowerInvariant() == relativeFile)
                    return id;
                }
              }
            }

            return baseRevisionId;
          }
        }
      }
    }

    #endregion
  }
}
