/*
 * Wraps the list of ReviewApiInfo entries that GetReviews hands back through its out parameter;
 * the list is null until it is assigned.
 */
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using System.Collections.Generic;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReviewsApiInfo
    {
        #region Constructors
        public ReviewsApiInfo()
        {
        }
        #endregion  // Constructors

        #region Properties
        [DataMember]
        public List<ReviewApiInfo> Reviews { get; set; }
        #endregion  // Properties
    }
}
