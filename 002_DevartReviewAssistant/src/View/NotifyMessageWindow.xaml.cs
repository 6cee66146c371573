/*
 * Fixed-size 200 by 90 notification popup driven by a NotifyMessageViewModel. A mouse press
 * anywhere closes it and runs the view model's CloseCommand. The View button does the same and
 * then runs ClickedCommand. A missing view model or command is skipped.
 */
using System.Windows;
using System.Windows.Input;

namespace Devart.ReviewAssistant.View
{
  public partial class NotifyMessageWindow
  {
    public const double PopupWidth = 200.0;
    public const double PopupHeight = 90.0;

    public NotifyMessageWindow()
    {
      InitializeComponent();
      Width = PopupWidth;
      Height = PopupHeight;
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      base.OnMouseDown(e);
      ClickClose();
    }

    void ClickView()
    {
      var viewModel = DataContext as NotifyMessageViewModel;
      if (viewModel != null && viewModel.ClickedCommand != null)
      {
        viewModel.ClickedCommand.Execute(null);
      }
    }

    void ClickClose()
    {
      // The window closes first and the command runs afterwards.
      Close();
      var viewModel = DataContext as NotifyMessageViewModel;
      if (viewModel != null && viewModel.CloseCommand != null)
      {
        viewModel.CloseCommand.Execute(null);
      }
    }

    void ViewClick(object sender, RoutedEventArgs e)
    {
      ClickClose();
      ClickView();
    }

    void CloseClick(object sender, RoutedEventArgs e)
    {
      ClickClose();
    }
  }
}
