/*
 * API view of one review: the review and project models, counts of open and total comments and of
 * defects, and lists of the participants and repositories.
 */
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using System.Collections.Generic;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReviewApiInfo
    {
        #region Constructors
        public ReviewApiInfo()
        {
        }
        #endregion  // Constructors

        #region Properties
        [DataMember]
        public int CommentsOpen { get; set; }

        [DataMember]
        public int CommentsTotal { get; set; }

        [DataMember]
        public int Defects { get; set; }

        [DataMember]
        public int DefectsOpen { get; set; }

        /// <summary>
        /// No constructor fills the lists, so they stay null when the sender leaves them unset.
        /// </summary>
        [DataMember]
        public List<ParticipantApiInfo> Participants { get; set; }

        [DataMember]
        public Project Project { get; set; }

        [DataMember]
        public List<RepositoryApiInfo> Repositories { get; set; }

        [DataMember]
        public Review Review { get; set; }
        #endregion // Properties
    }
}
