/*
 * An EntityContentControl that adds nothing in code beyond InitializeComponent, so whatever it
 * shows and binds is declared in its markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant.View
{
  /// <summary>
  /// Interaction logic for ProjectUserContentControl.xaml
  /// </summary>
  public partial class ProjectUserContentControl : EntityContentControl
  {
    public ProjectUserContentControl()
    {
      InitializeComponent();
    }
  }
}
