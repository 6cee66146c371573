/*
 * Serializable repository summary: its identifier, its name and its revisions held in a single
 * string.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class RepositoryApiInfo
    {
        #region Constructors
        public RepositoryApiInfo()
        {
        }
        #endregion  // Constructors

        #region Properties
        [DataMember]
        public Guid Id { get; set; }

        [DataMember]
        public String Name { get; set; }
        
        [DataMember]
        public String Revisions { get; set; }
        #endregion  // Properties
    }
}
