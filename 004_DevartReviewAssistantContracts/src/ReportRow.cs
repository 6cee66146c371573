/*
 * One report row, held as an array of cell values that can be printed for inspection.
 */
using System.Runtime.Serialization;
using System.Text;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public sealed class ReportRow
    {
        public ReportRow()
        {
        }

        [DataMember]
        public ReportValue[] Values { get; set; }

        /// <summary>
        /// Example: cells "a" and 1 print as "{ a, 1 }", an empty array prints "{ }", and a null
        /// array prints "NULL".
        /// </summary>
        public override string ToString()
        {
            if (Values == null)
            {
                return "NULL";
            }

            var result = new StringBuilder();
            result.Append('{');
            for (var i = 0; i < Values.Length; ++i)
            {
                if (i > 0)
                {
                    result.Append(',');
                }
                result.Append(' ');
                result.Append(Values[i].DisplayString);
            }
            result.Append(" }");
            return result.ToString();
        }
    }
}
