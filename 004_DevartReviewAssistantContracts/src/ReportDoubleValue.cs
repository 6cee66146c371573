/*
 * Report cell holding a Double, ordered and hashed by that value.
 */
using System;
using System.Runtime.Serialization;


namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReportDoubleValue : ReportComparableValue<Double>
    {
        public ReportDoubleValue(Double value)
            : base(value)
        {
        }
    }
}
