/*
 * After the add button is clicked, waits until the dispatcher is idle so the new repository's item
 * has been generated. It then finds the RepositoryControl whose RepositoryViewModel is new,
 * scrolls it into view and focuses it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.View
{
  /// <summary>
  /// Interaction logic for RepositoriesControl.xaml
  /// </summary>
  public partial class RepositoriesControl : DisposableControl
  {
    public RepositoriesControl()
    {
      InitializeComponent();
    }

    private void FocusNewRepo()
    {
      // Walks from the ItemsPresenter to its panel and then to the panel's item containers; a
      // missing level ends the search without moving focus.
      var ipresenter = VisualTreeHelperEx.FindChild<ItemsPresenter>(this.RepositoriesItemsControl);
      if (null == ipresenter) return;

      var ipanel = VisualTreeHelper.GetChild(ipresenter, 0);
      if (null == ipanel) return;

      int cc = VisualTreeHelper.GetChildrenCount(ipanel);
      if (0 == cc) return;

      for (int i = cc - 1; 0 <= i; i--) // in reverse order for performance (new item is the last one)
      {
        var item = VisualTreeHelper.GetChild(ipanel, i);
        if (null == item) continue;

        var control = VisualTreeHelperEx.FindChild<RepositoryControl>(item);
        if (null == control) continue;

        var model = control.DataContext as RepositoryViewModel;
        if (null == model || !model.IsNew) continue;

        control.BringIntoView();
        FocusHelper.Focus(control, true);
        // Stops at the first new item found from the end, so at most one control is focused.
        break;
      }
    }

    private void AddNewEntity_Click(object sender, RoutedEventArgs e)
    {
      SafeInvoker.BeginInvoke(new Action(FocusNewRepo), DispatcherPriority.ApplicationIdle);
    }

  }
}
