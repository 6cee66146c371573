/*
 * A pair of start and end positions; the one-argument constructor covers a whole line.
 */
using System.Globalization;

namespace Devart.ReviewAssistant
{
	public class TextSpan
	{
		public TextSpan(int lineIndex)
		{
			StartPosition = new TextPosition(lineIndex, 0);
			// int.MaxValue as the end column reaches past any real column on that line.
			EndPosition = new TextPosition(lineIndex, int.MaxValue);
		}
		public TextSpan(TextPosition startPosition, TextPosition endPosition)
		{
			StartPosition = startPosition;
			EndPosition = endPosition;
		}

		public TextPosition StartPosition
		{
			get;
			private set;
		}

		public TextPosition EndPosition
		{
			get;
			private set;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "StartPosition: {0}, EndPosition: {1}", StartPosition, EndPosition);
		}
	}
}
