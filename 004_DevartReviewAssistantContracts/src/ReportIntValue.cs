/*
 * Report cell holding an Int32, ordered and hashed by that value.
 */
using System;
using System.Runtime.Serialization;


namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReportIntValue : ReportComparableValue<Int32>
    {
        public ReportIntValue(Int32 value)
            : base(value)
        {
        }
    }
}
