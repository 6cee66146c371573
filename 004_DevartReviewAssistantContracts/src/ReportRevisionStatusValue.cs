/*
 * Report cell holding a RevisionStatus, displayed as the name that the enum's ToString gives.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReportRevisionStatusValue : ReportValue
    {
        public ReportRevisionStatusValue(RevisionStatus revisionStatus)
        {
            this.Value = revisionStatus;
        }

        [DataMember]
        public RevisionStatus Value { get; private set; }

        public override string DisplayString
        {
            get
            {
                return Value.ToString();
            }
        }

        /// <summary>
        /// Only a boxed RevisionStatus is compared by value; any other argument yields -1.
        /// </summary>
        public override int CompareTo(Object obj)
        {
            if (obj is RevisionStatus)
            {
                return Value.CompareTo(obj);
            }
            return -1;
        }
    }
}
