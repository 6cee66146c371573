/*
 * Reply editor that ReplyControl creates, adds and removes, passing in the reply's DataContext.
 * Its code-behind only loads the XAML, which declares the ContentTextBlock that ReplyControl
 * focuses.
 */
using     System.Windows;
using     System.Windows.Controls;
using     System.Windows.Media.Animation;
using     Devart.ReviewAssistant.Contracts;
using     Devart.ReviewAssistant.Models;
using     Devart.ReviewAssistant.Store;
using     System.Windows.Threading;
using     Devart.ReviewAssistant.Common;

namespace     Devart.ReviewAssistant.View
{
  /// <summary>
  /// Interaction logic for ReplyEditorControl.xaml
  /// </summary>
  public partial class ReplyEditorControl : EntityContentControl
  {
    public ReplyEditorControl()
    {
      InitializeComponent();
    }
  }
}
