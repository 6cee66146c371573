/*
 * Decides whether a review matches the global search text by checking its numeric id, title,
 * people, revision ids and comments. The constructor builds a CommentViewFilter over all comments,
 * so CheckItem can ask whether the review has any comment that passes the same search. New reviews
 * also count as matches.
 */
using System;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.Common;
using System.Windows;
using Devart.ReviewAssistant.View;
using System.Linq;

namespace Devart.ReviewAssistant
{
  sealed class ReviewViewFilter : ViewFilter<Review>
  {
    private readonly int? m_intSearchNumber;  // integer search parameter
    private readonly CommentViewFilter m_commentsFilter;

    public ReviewViewFilter(ItemsChangeContext<Review> context, ItemsChangeContext<Comment> commentsContext) : base(context)
    {
      m_commentsFilter = new CommentViewFilter(commentsContext, null);
      m_intSearchNumber = null;
      if (!string.IsNullOrEmpty(ViewOptions.Instance.FilterOptions.SearchText))
      {
        int intParam = -1;
        if (int.TryParse(ViewOptions.Instance.FilterOptions.SearchText, out intParam))
          m_intSearchNumber = intParam;
      }
    }

    protected override bool CheckItem(Review item)
    {
      if (item == null)
        return false;

      // Counts every non-null review, before the search check.
      FilteredByParentCount++;

      string searchText = ViewOptions.Instance.FilterOptions.SearchText;

      if (!string.IsNullOrEmpty(searchText))
      {
        searchText = searchText.ToLower();
        if (m_intSearchNumber.HasValue && item.NumericId == m_intSearchNumber.Value)
          return true;

        if (CheckStringForSearch(item.Title) || (CheckStringForSearch(item.Author?.FullName)) || (CheckStringForSearch(item.Moderator?.FullName)))
          return true;

        // Reviewers without a user are skipped.
        foreach (var reviewer in item.Reviewers)
          if (reviewer.User != null && CheckStringForSearch(reviewer.User.FullName))
            return true;

        // Each revision id of each edition is compared with the lowered search text through
        // CheckStringEqualing.
        foreach (var repository in item.Repositories)
          foreach (var edition in repository.Editions)
            if (edition.Revisions != null && edition.Revisions.RevisionIds != null)
              foreach (var revision in edition.Revisions.RevisionIds)
                if (CheckStringEqualing(revision, searchText))
                  return true;
        
        // Matches when any comment attached to the review passes the search, new comments
        // included.
        if (m_commentsFilter.HasVisibleComment(new CommentParentId(item)))
          return true;
        else if (ChangeContext.IsItemNew(item.Id))
          return true;

        return false;
      }
      else
        return true;
    }

    private bool CheckStringForSearch(string text) => text != null && TextHelper.Contains(text, ViewOptions.Instance.FilterOptions.SearchText, m_intSearchNumber.HasValue, true);

    /// <summary>
    /// Shelveset ids match when their name contains the search text; other ids match by common
    /// prefix. For example, text "a1b2c3d4e5" and search "A1B2C3D4" compare 8 characters and match,
    /// while search "a1b2" is under 8 characters and so needs an exact match.
    /// </summary>
    private bool CheckStringEqualing(string text, string search)
    {
      text = text ?? string.Empty;
      search = search ?? string.Empty;

      VCShelveset parsedShelveset = VCShelveset.Parse(text);
      if (parsedShelveset != null)
        return parsedShelveset.Name.IndexOf(search, StringComparison.InvariantCultureIgnoreCase) >= 0;

      int chCount = Math.Min(text.Length, search.Length);

      if (chCount < 8)
      {
        /* support short revision numbers */
        return text.Equals(search, StringComparison.InvariantCultureIgnoreCase);
      }

      return text.Substring(0, chCount).Equals(search.Substring(0, chCount), StringComparison.InvariantCultureIgnoreCase);
    }
  }
}
