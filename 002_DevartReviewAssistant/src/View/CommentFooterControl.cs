/*
 * Code-behind for a comment's footer: a defect link click runs the bound comment's
 * navigate-to-editor command, and command buttons' visibility changes go to FocusRestorer.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
  public partial class CommentFooterControl : DisposableControl
  {
    public CommentFooterControl()
    {
      InitializeComponent();
    }

    void CommandButton_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
    {
      FocusRestorer.OnIsVisibleChanged(sender, e);
    }

    private void HyperlinkDefect_Click(object sender, RoutedEventArgs e)
    {
      var commentViewModel = this.DataContext as CommentViewModel;
      // Does nothing when the DataContext is not a CommentViewModel.
      if (commentViewModel != null)
      {
        commentViewModel.NavigateToEditorCommand.Execute(null);
      }
    }
  }
}
