/*
 * Serializable request filter that pairs a data filter type and a project filter with a version
 * number and an optional starting version.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class DataFilter
    {
        public DataFilter()
        {
            // Only instances built in code start at -1; DataContractSerializer does not run
            // constructors, so a deserialized filter keeps whatever Version the message holds.
            this.Version = -1;
        }

        [DataMember]
        public DataFilterType FilterType { get; set; }

        [DataMember]
        public ProjectFilter ProjectFilter { get; set; }

        [DataMember]
        public Int32 Version { get; set; }

        [DataMember]
        public Int32? VersionSince { get; set; }
    }
}
