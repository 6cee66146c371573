/*
 * Loads the XAML layout, then applies the hyperlink enabling helper to the comment text block.
 */
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
  public partial class NoCommentsControl : UserControl
  {
    public NoCommentsControl()
    {
      InitializeComponent();
      HyperlinkHelper.FixHyperlinkEnabling(CommentTextBlock);
    }
  }
}
