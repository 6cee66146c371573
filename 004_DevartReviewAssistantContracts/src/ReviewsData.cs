/*
 * Carries reviews as full ReviewInfo objects and deleted reviews only as Guids.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReviewsData
	{
		public ReviewsData()
        {
        }

        [DataMember]
        public ReviewInfo[] Reviews { get; set; }

        [DataMember]
        public Guid[] RemovedReviews { get; set; }
    }
}
