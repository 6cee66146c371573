/*
 * Written from its caller, ReviewViewModel.ApplyCurrentReviewerStatusTransition: a reviewer (mb)
 * with the status it had before the transition (mc).
 */
namespace Devart.ReviewAssistant
{
    internal sealed class ReviewerStatusPair<TItem, TStatus>
    {
        private readonly TItem item;
        private readonly TStatus oldStatus;

        public ReviewerStatusPair(TItem item, TStatus oldStatus)
        {
            this.item = item;
            this.oldStatus = oldStatus;
        }

        public TItem mb()
        {
            return item;
        }

        public TStatus mc()
        {
            return oldStatus;
        }
    }
}
