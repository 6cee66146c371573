/*
 * Tabbed options tool window that creates its own OptionsViewModel as its data context. It
 * switches to the tab named in the view model's ActivateTabOnError event. The Apply and Cancel
 * area starts collapsed through ApplyCancelVisibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
  public partial class OptionsControl : TabbedToolWindowControl
  {
    public static readonly DependencyProperty ApplyCancelVisibilityProperty = DependencyProperty.Register("ApplyCancelVisibility", typeof(Visibility), typeof(OptionsControl), new PropertyMetadata(Visibility.Collapsed));

    public Visibility ApplyCancelVisibility
    {
      get { return (Visibility)GetValue(ApplyCancelVisibilityProperty); }
      set { SetValue(ApplyCancelVisibilityProperty, value); }
    }

    public OptionsControl()
    {
      InitializeComponent();
      var viewModel = new OptionsViewModel();
      viewModel.ActivateTabOnError += (o, arg) => ActivateView(arg.Param);
      DataContext = viewModel;

      InitializeTabControl(MainTabControl);
    }
  }
}
