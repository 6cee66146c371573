/*
 * Record of one review's title, numeric id and project Guid, fixed by private setters;
 * ReportReviewValue shows the titles of these records.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReviewDetails
    {
        public ReviewDetails(String title, Int32 reviewId, Guid projectId)
        {
            this.ReviewTitle = title;
            this.ReviewId = reviewId;
            this.ProjectId = projectId;
        }

        [DataMember]
        public String ReviewTitle { get; private set; }

        [DataMember]
        public Int32 ReviewId  { get; private set; }

        [DataMember]
        public Guid ProjectId { get; private set; }
    }
}
