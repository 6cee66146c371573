/*
 * Serializable summary of one review participant: the participant's identifier and display name,
 * the participant's role in the review typed by ReviewRole, and the reviewer state typed by
 * ReviewerStatus.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ParticipantApiInfo
    {
        #region Constructors
        public ParticipantApiInfo()
        {
        }
        #endregion  // Constructors

        #region Properties
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public ReviewRole Role { get; set; }

        [DataMember]
        public ReviewerStatus State { get; set; }
        #endregion // Properties
    }
}
