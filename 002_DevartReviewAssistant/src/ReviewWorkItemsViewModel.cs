/*
 * Lists the work items linked to the revisions in the review's TFS repositories. On first read,
 * ShowRelatedWorkItems is set from whether any attached repository is TFS, and it can be set
 * directly after that. Related work items load only when the section is expanded, run under a wait
 * cursor, and stay cached until RefreshWorkItems clears them. Load errors go to the
 * operation-failed handler, and RelatedWorkItems is announced as changed whether or not the load
 * succeeds.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;
using Devart.ReviewAssistant.View;
using Devart.ReviewAssistant.WorkItems;

namespace Devart.ReviewAssistant
{
  public class ReviewWorkItemsViewModel : ReviewSectionViewModel
  {
    /// <summary>
    /// Hides the base member and supplies the work-items section kind to the base constructor.
    /// </summary>
    private static readonly new ReviewViewEntityType EntityType = ReviewViewEntityType.WorkItems;

    /// <summary>
    /// Null means not yet calculated, and the getter fills it in on first read.
    /// </summary>
    private bool? _showRelatedWorkItems;
    private List<WorkItem> _relatedWorkItemCache;

    public ReviewWorkItemsViewModel(ReviewViewModel review)
      : base(review, null, EntityType)
    {
    }

    public bool ShowRelatedWorkItems
    {
      get
      {
        if (_showRelatedWorkItems == null)
          CalculateShowRelatedWorkItems();
        return _showRelatedWorkItems.Value;
      }
      set
      {
        if (_showRelatedWorkItems != value)
        {
          _showRelatedWorkItems = value;
          OnPropertyChanged("ShowRelatedWorkItems");
        }
      }
    }

    public IList<WorkItem> RelatedWorkItems
    {
      get { return _relatedWorkItemCache; }
    }

    public void RefreshWorkItems()
    {
      // Replaying the current expanded state reloads at once only if the section is open;
      // otherwise RelatedWorkItems stays null until the next expansion.
      _relatedWorkItemCache = null;
      OnExpandedChanged(IsExpanded);
    }

    internal override void OnExpandedChanged(bool value)
    {
      if (value)
        CalculateRelatedWorkItems();
    }

    private void CalculateShowRelatedWorkItems()
    {
      var enable = false;
      foreach (var reviewRepository in Review.Editable.Repositories)
      {
        if (reviewRepository.Repository.Info.Type == RepositoryType.TFS)
        {
          enable = true;
          break;
        }
      }
      ShowRelatedWorkItems = enable;
    }

    private void CalculateRelatedWorkItems()
    {
      if (_relatedWorkItemCache != null)
        return;
      // The cache is assigned before loading, so after a failure it keeps the items found so far,
      // and later expansions do not retry until RefreshWorkItems runs.
      _relatedWorkItemCache = new List<WorkItem>();
      try
      {
        DialogHelper.PerformWithWaitCursor(CalculateRelatedWorkItemsCore);
      }
      catch (Exception error)
      {
        GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(error);
      }
      finally
      {
        OnPropertyChanged("RelatedWorkItems");
      }
    }

    private void CalculateRelatedWorkItemsCore()
    {
      var editions = Review.Editable.Repositories;
      if (editions == null)
        return;
      foreach (var item in editions)
      {
        var repository = item.Repository;
        if (repository == null)
        {
          MessageWindow.Show(Strings.Error_CodeRepository_NotFound, MessageIconType.Error);
          // A missing repository stops the whole load after showing an error, and items already
          // gathered stay cached.
          return;
        }

        if (repository.Info.Type == RepositoryType.TFS)
        {
          using (var connection = VCConnectionFactory.CreateConnection(repository))
          {
            if (connection == null)
              continue;
            var table = item.Editions;
            if (table == null || table.Count <= 0)
              continue;
            var e1 = table[0];
            // Only the first edition is checked; if its revisions are unspecified, the whole
            // repository is skipped.
            if (!e1.Revisions.IsSpecified)
              continue;
            var revisions = new List<string>();
            // Revision ids from every edition are gathered so that each repository needs only one
            // work-item query.
            foreach (var e in table)
              revisions.AddRange(e.Revisions.RevisionIds);
            var r = connection.GetRelatedWorkItems(revisions.ToArray()).Value;
            if (r != null && r.Length > 0)
              _relatedWorkItemCache.AddRange(r);
          }
        }
      }
    }
  }
}
