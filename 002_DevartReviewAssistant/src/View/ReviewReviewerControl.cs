/*
 * Loads its markup and takes all other behaviour from ReviewParticipantBaseControl.
 */
namespace Devart.ReviewAssistant.View
{
    using Devart.ReviewAssistant.Common;

    public partial class ReviewReviewerControl : ReviewParticipantBaseControl
    {
        public ReviewReviewerControl()
        {
            InitializeComponent();
        }
    }
}
