/*
 * Shows one row in a marker's popup, bound to a comment view model, with the comment's plain text
 * on its details button. Hovering the row selects the comment through the marker's manager, and
 * leaving it clears the selection. Clicking details looks the comment up again by id in its
 * context's collection and passes it to EventAggregator.ToComment.
 */
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Store;
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Devart.ReviewAssistant.View
{
    public partial class MarkerUIItem : DisposableControl
    {
        private readonly CommentsMarker _marker;
        private CommentViewModel _comment;

        public MarkerUIItem(CommentViewModel comment, CommentsMarker marker)
        {
            _comment = comment;
            // A null marker is rejected here because both hover handlers call its manager.
            _marker = marker ?? throw new ArgumentNullException("marker");
            InitializeComponent();
            DataContext = comment;
            this.detailsButton.Content = TextHelper.GetPlainText(comment.Text, true);
            this.MouseEnter += (sender, e) => { ShowPreview(); };
            this.MouseLeave += (sender, e) => { HidePreview(); };
        }

        internal void HidePreview()
        {
            _marker.GetManager().ClearSelectedComment();
        }

        internal void ShowPreview()
        {
            _marker.GetManager().SetSelectedComment(_comment.Editable.Id, false);
        }

        private void ButtonDetails_Click(object sender, RoutedEventArgs e)
        {
            // Reads DataContext rather than _comment, so a replaced context is used. A context
            // that is not a CommentViewModel makes the click do nothing.
            CommentViewModel cVm = DataContext as CommentViewModel;
            if (cVm != null)
            {
                EventAggregator.Instance.ToComment(cVm.Entity.Context.Comments.GetItemById(cVm.Entity.Id));
            }
        }
    }
}
