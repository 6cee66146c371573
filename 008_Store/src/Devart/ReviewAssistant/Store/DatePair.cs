/*
 * Holds two DateTime values and treats two pairs as equal when both values match in order.
 */
using System;

namespace Devart.ReviewAssistant.Store
{
	public class DatePair : IEquatable<DatePair>
	{
		public DatePair()
		{
		}

		public DateTime Date1 { get; set; }

		public DateTime Date2 { get; set; }

		#region IEquatable members

		public bool Equals(DatePair other)
		{
			return (Date1 == other.Date1 && Date2 == other.Date2);
		}

		#endregion
	}
}
