/*
 * Holds report output either as column and row arrays or as one serialized data-set string; each
 * constructor sets only its own members, so the other members stay null.
 */
using System;
using System.Runtime.Serialization;


namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReportData
    {
        public ReportData(ReportColumn[] columns, ReportRow[] rows)
        {
            this.Columns = columns;
            this.Rows = rows;
        }

        public ReportData(String serializedDataSet)
        {
            this.SerializedDataSet = serializedDataSet;
        }

        [DataMember]
        public ReportColumn[] Columns { get; private set; }

        [DataMember]
        public ReportRow[] Rows { get; private set; }

        [DataMember]
        public String SerializedDataSet { get; private set; }
    }
}
