/*
 * Builds a selectable collection view of a repository's editions, with a chosen edition made
 * current, and reads the selected edition back.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
  static class ReviewEditionViews
  {
    public static CollectionView CreateEditionsView(ReviewRepository repo, int defaultEdition)
    {
      List<ReviewEditionPresentationViewModel> items = new List<ReviewEditionPresentationViewModel>();
      ReviewEditionPresentationViewModel currentEditionInfo = null;
      if (repo != null)
      {
        foreach (ReviewEdition edition in repo.Editions)
        {
          ReviewEditionPresentationViewModel editionInfo = new ReviewEditionPresentationViewModel(edition);
          items.Add(editionInfo);
          // The first edition is the fallback, and any later edition whose number equals
          // defaultEdition replaces it. With no match the first stays current; with duplicates the
          // last match wins.
          if (currentEditionInfo == null || edition.EditionNo == defaultEdition)
            currentEditionInfo = editionInfo;
        }
      }

      // A null repo gives an empty view with no current item.
      CollectionView editionsView = new ListCollectionView(items);

      if (currentEditionInfo != null)
        editionsView.MoveCurrentTo(currentEditionInfo);

      return editionsView;
    }

    public static ReviewEdition GetSelectedEdition(CollectionView editionsView)
    {
      if (editionsView.CurrentItem != null)
      {
        // A current item of any other type throws InvalidCastException here.
        ReviewEditionPresentationViewModel editionInfo = (ReviewEditionPresentationViewModel)editionsView.CurrentItem;
        return editionInfo.Item;
      }

      return null;
    }

  }
}
