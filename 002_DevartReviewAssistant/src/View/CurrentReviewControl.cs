/*
 * Code-behind for the current-review view; it only loads its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
  public partial class CurrentReviewControl : DisposableControl
  {
    public CurrentReviewControl()
    {
      InitializeComponent();
    }
  }
}
