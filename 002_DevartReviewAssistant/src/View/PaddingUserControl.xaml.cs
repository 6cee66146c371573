/*
 * Holds a PaddingControl whose constructor only loads its XAML layout.
 */
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
  public partial class PaddingControl : UserControl
  {
    public PaddingControl()
    {
      InitializeComponent();
    }
  }
}
