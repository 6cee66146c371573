/*
 * Serializable description of one revision: its id, a display id, its author, its description and
 * its date.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class RevisionData
    {
        public RevisionData()
        {
        }

        [DataMember]
        public String Id { get; set; }

        [DataMember]
        public String DisplayId { get; set; }

        [DataMember]
        public String Author { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public DateTime Date { get; set; }
    }
}
