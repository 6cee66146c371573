/*
 * Report cell holding a string; a null string sorts before any non-null one.
 */
using System;
using System.Runtime.Serialization;


namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReportStringValue : ReportComparableValue<String>
    {
        public ReportStringValue(String value)
            : base(value)
        {
        }
    }
}
