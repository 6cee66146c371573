/*
 * Hosts the comments list and answers comment-navigation requests from the shared EventAggregator.
 * A request is deferred on the dispatcher, a filter that would hide the comment is reset, and the
 * matching row is expanded, scrolled to and focused. The subscription made in the constructor is
 * removed in Dispose, so the singleton no longer holds a handler into a disposed control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Devart.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant.View
{
  public partial class CommentsControl : DisposableControl
  {
    public CommentsControl()
    {
      InitializeComponent();
      EventAggregator.Instance.NavigateToComment += EventAggregatorOnNavigateToComment;
    }

    protected override void Dispose(bool disposing)
    {
      EventAggregator.Instance.NavigateToComment -= EventAggregatorOnNavigateToComment;
      base.Dispose(disposing);
    }

    /// <summary>
    /// Открытие просмотра комменатрия.
    /// </summary>
    private void EventAggregatorOnNavigateToComment(object sender, ParamEventArgs<Comment> e)
    {
      // Queued at Loaded priority so the work runs after pending higher-priority dispatcher work
      // such as layout.
      Dispatcher.BeginInvoke((Action)(() => NavigateToComment(sender, e)), DispatcherPriority.Loaded);
    }

    private void NavigateToComment(object sender, ParamEventArgs<Comment> e)
    {
      var panel = VisualTreeHelperEx.FindDescendant<SmoothPanel>(CommentsList);
      Comment expectedComment = e.Param;
      CommentParentId expectedParentId = CommentParentId.FromComment(expectedComment);

      // Clears a non-empty filter for the comment's parent so the filter does not hide the target
      // comment.
      if (!ViewOptions.Instance.FilterOptions.IsEmpty(expectedParentId))
      {
        ViewOptions.Instance.FilterOptions.Reset(expectedParentId);
      }

      if (panel != null && CommentsList.HasItems)
      {
        for (int i = 0; i < CommentsList.Items.Count; i++)
        {
          CommentViewModel comment = CommentsList.Items[i] as CommentViewModel;
          // Matches by entity Id, not by reference; only the first match is used.
          if (comment != null && comment.Entity.Id == expectedComment.Id)
          {
            comment.IsExpanded = true;
            panel.ScrollIntoView(i, by => FocusHelper.Focus(by));
            break;
          }
        }
      }
    }
  }
}
