/*
 * Code-behind for a DisposableControl that only loads its XAML-defined content in the constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.View
{
    public partial class ReviewHintControl : DisposableControl
    {
        public ReviewHintControl()
        {
            InitializeComponent();
        }
    }
}
