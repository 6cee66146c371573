/*
 * Filters comments for a view by parent and by the global search text, and answers per-parent
 * visibility questions. The constructor reads ChangeContexts.Comments once and groups the comments
 * by parent, either for one given parent or for all parents. It also parses the search text as an
 * integer once. CheckItem requires the comment's parent to equal the one in the filter options.
 * HasVisibleComment and CountVisibleComments read the map and skip that parent check. The map is
 * built only in the constructor, so comments added later are not seen by those lookups.
 */
using System;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Devart.ReviewAssistant.Common;
using System.Windows;

namespace Devart.ReviewAssistant
{
  sealed class CommentViewFilter : ViewFilter<Comment>
  {
    /// <summary>
    /// Empty groups are never stored, so a missing key means the parent has no comments.
    /// </summary>
    private readonly Dictionary<CommentParentId, List<Comment>> m_byParentCommentsMap;

    /// <summary>
    /// Set only when the whole search text parses as an int: "42" gives 42, while "42a" leaves it
    /// null.
    /// </summary>
    private readonly int? m_intSearchNumber;  // integer search parameter
    public CommentViewFilter(ItemsChangeContext<Comment> context, CommentParentId parentId = null) : base(context)
    {
      CommentParentId filterParentId = parentId;

      m_intSearchNumber = null;
      if (!string.IsNullOrEmpty(ViewOptions.Instance.FilterOptions.SearchText))
      {
        int intParam = -1;
        if (int.TryParse(ViewOptions.Instance.FilterOptions.SearchText, out intParam))
          m_intSearchNumber = intParam;
      }

      m_byParentCommentsMap = new Dictionary<CommentParentId, List<Comment>>();
      if (filterParentId != null)
      {
        // Only comments whose parent equals the given one are kept, so the map has at most one
        // key.
        List<Comment> comments = ChangeContexts.Comments.Items.Where(c => CommentParentId.FromComment(c).Equals(filterParentId)).ToList();
        if (comments.Count > 0)
          m_byParentCommentsMap.Add(filterParentId, comments);
      }
      else
      {
        foreach (Comment comment in ChangeContexts.Comments.Items)
        {
          CommentParentId commentParentId = CommentParentId.FromComment(comment);

          List<Comment> commentsByParentList;
          if (!m_byParentCommentsMap.TryGetValue(commentParentId, out commentsByParentList))
          {
            commentsByParentList = new List<Comment>();
            m_byParentCommentsMap.Add(commentParentId, commentsByParentList);
          }

          commentsByParentList.Add(comment);
        }
      }
    }

    /// <summary>
    /// Returns true as soon as one comment of this parent passes the search, counting new items as
    /// matches.
    /// </summary>
    public bool HasVisibleComment(CommentParentId parentId)
    {
      List<Comment> comments;
      if (m_byParentCommentsMap.TryGetValue(parentId, out comments))
      {
        foreach (Comment comment in comments)
        {
          if (CheckComment(comment, false, true))
            return true;
        }
      }

      return false;
    }

    public int CountVisibleComments(CommentParentId parentId)
    {
      int count = 0;
      List<Comment> comments;
      if (m_byParentCommentsMap.TryGetValue(parentId, out comments))
      {
        foreach (Comment comment in comments)
        {
          if (CheckComment(comment, false, false))
            ++count;
        }
      }

      return count;
    }

    protected override bool CheckItem(Comment item)
    {
      // Filter comments by CommentParentId
      return CheckComment(item, true, true);
    }

    private bool CheckComment(Comment item, bool useCommentParentCheck, bool useIsNewCheck)
    {
      if (item == null)
        return false;

      // compare comment parent objects
      if (useCommentParentCheck && CommentParentId.FromComment(item) != ViewOptions.Instance.FilterOptions.CommentParentId)
        return false;

      // Incremented after the parent check but before the search check, so it counts parent
      // matches, not search matches.
      FilteredByParentCount++;

      string searchText = ViewOptions.Instance.FilterOptions.SearchText;

      // With empty search text, every comment that passed the parent check is visible.
      if (!string.IsNullOrEmpty(searchText))
      {
        searchText = searchText.ToLower();
        // A numeric search matches a comment whose numeric id equals it, before any text is
        // checked.
        if (m_intSearchNumber.HasValue && item.NumericId == m_intSearchNumber.Value)
          return true;

        if (CheckStringForSearch(item.Text))
          return true;

        // Author and assignee names are searched only for comments that have no review id.
        if (!item.ReviewId.HasValue)
        {
          if (CheckStringForSearch(item.Author?.FullName) || CheckStringForSearch(item.Assignee?.FullName))
            return true;
        }

          // Only the file name part of the stored path is matched against the lowered search text,
          // so folder names never match.
          string filePath = Storage.Instance.Positions.GetFilePathByComment(item.Id);
        if (filePath != null)
        {
          filePath = Path.GetFileName(filePath);
          if (filePath.ToLower().Contains(searchText))
            return true;
        }

        // When enabled, new items stay visible even if nothing else matched; CountVisibleComments
        // turns this off.
        if (useIsNewCheck && ChangeContext.IsItemNew(item.Id))
          return true;

        return false;
      }
      else
        return true;
    }
    /// <summary>
    /// Tells TextHelper.Contains whether the search is numeric; null text never matches.
    /// </summary>
    private bool CheckStringForSearch(string text) => text != null && TextHelper.Contains(text, ViewOptions.Instance.FilterOptions.SearchText, m_intSearchNumber.HasValue, true);

  }
}
