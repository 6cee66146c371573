/*
 * Orders comments for display, falling back from the base ordering to status and then to creation
 * time.
 */
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
  public class CommentComparer : ItemsComparer<Comment>
  {
    public CommentComparer()
    {
    }

    protected override ItemsChangeContext<Comment> ChangeContext
    {
      get { return ChangeContexts.Comments; }
    }
    public override int Compare(Comment x, Comment y)
    {
      int result = base.Compare(x, y);
      if (result != 0) return result;

      // false sorts before true, so open comments precede closed ones and, among those, non-fixed
      // precede fixed; remaining ties go oldest first.
      result = (x.Status == CommentStatus.Closed).CompareTo(y.Status == CommentStatus.Closed);
      if (result == 0) {
        result = (x.Status == CommentStatus.Fixed).CompareTo(y.Status == CommentStatus.Fixed);
      }
      if (result == 0) {
        result = x.RowInfo.Created.CompareTo(y.RowInfo.Created);
      }
      return result;
    }
  }
}
