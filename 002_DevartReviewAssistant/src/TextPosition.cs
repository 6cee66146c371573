/*
 * A line and column position, ordered by line first and then by column; all equality and
 * relational operators go through CompareTo.
 */
using System;
using System.Globalization;

namespace Devart.ReviewAssistant
{
	public struct TextPosition : IComparable<TextPosition>, IEquatable<TextPosition>
	{
		public static bool operator ==(TextPosition a, TextPosition b)
		{
			return a.CompareTo(b) == 0;
		}
		public static bool operator !=(TextPosition a, TextPosition b)
		{
			return a.CompareTo(b) != 0;
		}
		public static bool operator >(TextPosition a, TextPosition b)
		{
			return a.CompareTo(b) > 0;
		}
		public static bool operator <(TextPosition a, TextPosition b)
		{
			return a.CompareTo(b) < 0;
		}
		public static bool operator >=(TextPosition a, TextPosition b)
		{
			return a.CompareTo(b) >= 0;
		}
		public static bool operator <=(TextPosition a, TextPosition b)
		{
			return a.CompareTo(b) <= 0;
		}


		public TextPosition(int lineIndex, int columnIndex)
			: this()
		{
			this.LineIndex = lineIndex;
			this.ColumnIndex = columnIndex;
		}

		public int LineIndex
		{
			get;
			private set;
		}

		public int ColumnIndex
		{
			get;
			private set;
		}

		public int CompareTo(TextPosition other)
		{
			// The column decides only when the lines are equal, e.g. (2,9) < (3,0) and (3,1) <
			// (3,4).
			int compareResult = LineIndex.CompareTo(other.LineIndex);
			if(compareResult == 0)
			{
				compareResult = ColumnIndex.CompareTo(other.ColumnIndex);
			}
			return compareResult;
		}

		public bool Equals(TextPosition other)
		{
			return CompareTo(other) == 0;
		}

		public override bool Equals(object obj)
		{
			return (obj is TextPosition) && Equals((TextPosition)obj);
		}

		public override int GetHashCode()
		{
			// XOR hash: (1,2) and (2,1) both give 3, and Equals still tells them apart.
			return this.LineIndex ^ this.ColumnIndex;
		}

		public override string ToString()
		{
			return String.Format(CultureInfo.InvariantCulture, "Line: {0}, Column: {1}", this.LineIndex, this.ColumnIndex);
		}
	}
}
