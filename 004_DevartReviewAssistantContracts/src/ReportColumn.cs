/*
 * Describes one report column by name, value type and option flags; all three are fixed at
 * construction through private setters, and the serializer also fills them.
 */
using System;
using System.Runtime.Serialization;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
    public sealed class ReportColumn
    {
        /// <summary>
        /// Shorthand for a column with ReportColumnOptions.None.
        /// </summary>
        public ReportColumn(String name, ReportColumnType columnType)
            : this(name, columnType, ReportColumnOptions.None)
        {
        }

        public ReportColumn(String name, ReportColumnType columnType, ReportColumnOptions options)
        {
            this.Name = name;
            this.Options = options;
            this.ColumnType = columnType;
        }
        
        [DataMember]
        public String Name { get; private set; }

        [DataMember]
        public ReportColumnType ColumnType { get; private set; }

        [DataMember]
        public ReportColumnOptions Options { get; private set; }

        /// <summary>
        /// A column prints as its Name alone.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
