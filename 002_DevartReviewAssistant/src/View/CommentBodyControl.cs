/*
 * Hosts the content shown inside the comment's replies expander once it is opened.
 */
namespace Devart.ReviewAssistant.View
{
    using System.Windows.Controls;
    using System.Windows;

    public partial class CommentBodyControl : DisposableControl
    {
        public CommentBodyControl()
        {
            InitializeComponent();
        }
    }
}
