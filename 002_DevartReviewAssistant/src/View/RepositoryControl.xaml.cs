/*
 * Edits one repository: a hyperlink opens its URI through Process.Start, and a button lets the
 * user pick the working directory in a dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Devart.ReviewAssistant.Common;
using System.Diagnostics;

namespace Devart.ReviewAssistant.View
{
  /// <summary>
  /// Interaction logic for RepositoryControl.xaml
  /// </summary>
  public partial class RepositoryControl : EntityContentControl
  {
    public RepositoryControl()
    {
      InitializeComponent();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
    {
      // go to hyperlink
      Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
      e.Handled = true;
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      RepositoryViewModel vm = this.DataContext as RepositoryViewModel;
      if (vm != null)
      {
        // A null working directory opens the dialog with an empty path. The view model is updated
        // only when SelectDirectory returns true, so cancelling keeps the old value.
        string path = vm.WorkingDirectory ?? string.Empty;
        if (DialogHelper.SelectDirectory(ref path))
        {
          vm.WorkingDirectory = path;
        }
      }
    }
  }
}
