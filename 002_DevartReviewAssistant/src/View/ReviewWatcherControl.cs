/*
 * Loads its markup and, like the reviewer control, inherits all other behaviour from
 * ReviewParticipantBaseControl.
 */
namespace Devart.ReviewAssistant.View
{
    using Devart.ReviewAssistant.Common;

    /// <summary>
    /// Interaction logic for ReviewWatcherControl.xaml
    /// </summary>
    public partial class ReviewWatcherControl : ReviewParticipantBaseControl
    {
        public ReviewWatcherControl()
        {
            InitializeComponent();
        }
    }
}
