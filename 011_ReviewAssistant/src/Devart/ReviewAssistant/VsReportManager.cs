using System;
using Devart.ReviewAssistant.Reports;

namespace Devart.ReviewAssistant
{
    public class VsReportManager : IReportManager
    {
        /// <summary>Exports the review.</summary>
        /// <param name="reviewId">The review id.</param>
        public void ExportReview(Guid reviewId)
        {
            ReportsCore.ExportReview(reviewId);
        }
    }
}
