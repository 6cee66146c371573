/*
 * Code-behind for a DisposableControl whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public partial class ReviewParticipantsControl : DisposableControl
    {
        public ReviewParticipantsControl()
        {
            this.InitializeComponent();
        }
    }
}
