/*
 * Request settings for a report: its type, an optional project and a date range. The KnownType
 * attribute lets CodeCoverageReportParameters travel wherever this type is declared.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    [KnownType(typeof(CodeCoverageReportParameters))]
    public class ReportParameters
    {
        public ReportParameters()
        {
            // Code-built instances start with the latest possible end date, while StartDate
            // defaults to DateTime.MinValue; deserialized instances skip this constructor.
            this.EndDate = DateTime.MaxValue;
        }

        [DataMember]
        public ReportType ReportType { get; set; }

        [DataMember]
        public Guid? ProjectId { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }

        [DataMember]
        public DateTime EndDate { get; set; }
    }
}
