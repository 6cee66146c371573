/*
 * Compares Review items through the generic ItemsComparer, with the Reviews change context as the
 * only thing supplied here.
 */
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    /// <summary>
    /// Сравнивает два ревью по последнему обновлению
    /// </summary>
    public class ReviewComparer : ItemsComparer<Review>
    {
        #region Overrides

        protected override ItemsChangeContext<Review> ChangeContext
        {
            get { return ChangeContexts.Reviews; }
        }

        #endregion
    }
}
