/*
 * DisposableControl whose constructor only calls InitializeComponent; its layout and bindings come
 * from the associated XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Devart.Common;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.View
{
  /// <summary>
  /// Interaction logic for ProjectUsersControl.xaml
  /// </summary>
  public partial class ProjectUsersControl : DisposableControl
  {
    public ProjectUsersControl()
    {
      InitializeComponent();
    }
  }
}
