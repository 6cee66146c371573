/*
 * Code-behind for a DisposableControl whose constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public partial class ReviewAssigneesControl : DisposableControl
    {
        public ReviewAssigneesControl()
        {
            this.InitializeComponent();
        }
    }
}
