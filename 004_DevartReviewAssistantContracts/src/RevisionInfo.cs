/*
 * Records which reviews relate to a revision and the revision's review status.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class RevisionInfo
    {
        public RevisionInfo()
        {
            // Code-built instances get an empty list and NeedsReview; DataContractSerializer skips
            // this constructor, so deserialized instances take both values from the message.
            this.RelatedReviews = new List<Guid>();
            this.Status = RevisionStatus.NeedsReview;
        }

        [DataMember]
        public List<Guid> RelatedReviews { get; set; }

        [DataMember]
        public RevisionStatus Status { get; set; }
    }
}
