/*
 * Report cell holding a DateTime, ordered and hashed by that value.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public class ReportDateTimeValue : ReportComparableValue<DateTime>
    {
        public ReportDateTimeValue(DateTime value)
            : base(value)
        {
        }
    }
}
