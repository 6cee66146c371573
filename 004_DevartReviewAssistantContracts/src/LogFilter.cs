/*
 * Serializable log query criteria: a project filter, Guid lists of users, reviews and comments, a
 * start and end date, and a flag about the caller's own entries.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
	public class LogFilter
	{
		public LogFilter()
		{
		}

        [DataMember]
        public ProjectFilter ProjectFilter { get; set; }

        [DataMember]
		public Guid[] Users { get; set; }

        [DataMember]
		public Guid[] Reviews { get; set; }

        [DataMember]
		public Guid[] Comments { get; set; }

        /// <summary>
        /// A date left unset keeps DateTime.MinValue, and an unset Guid list stays null.
        /// </summary>
        [DataMember]
		public DateTime StartDate { get; set; }

        [DataMember]
		public DateTime EndDate { get; set; }

        [DataMember]
        public Boolean ExcludeCallerEntries { get; set; }
    }
}
