/*
 * Holds an anchor for a span of code and converts it to and from a semicolon-separated string. The
 * span is described by a start and an end line number, a hash and a horizontal position for each
 * end, and a list of (hash, offset) pairs for each end. The string constructor reads the "V2"
 * layout when the first item is that tag and the older layout otherwise. ToString always writes
 * the V2 layout, so reading a string and writing it back upgrades old text. The second constructor
 * takes every value directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
	public class CodeSnap
	{
		private int absoluteStartLine;
		private int absoluteEndLine;
		private int startLineHash;
		private int endLineHash;

		private int horizontalStartPosition;
		private int horizontalEndPosition;

		private KeyValuePair<int, int>[] startHashOffsetPairs;
		private KeyValuePair<int, int>[] endHashOffsetPairs;

		/// <summary>
		/// Split always returns at least one item for a non-null string, so the fallback branch
		/// runs only for null text. An empty string reaches ParseSource1 as a single empty item.
		/// </summary>
		public CodeSnap(string text)
		{
			var parts = text == null ? null : text.Split(';');
			if (parts != null && parts.Length > 0)
			{
				// The tag is upper-cased first, so "v2" is accepted too.
				if (parts[0].ToUpperInvariant() == "V2")
				{
					this.ParseSource2(parts);
				}
				else
				{
					this.ParseSource1(parts);
				}
			}
			else
			{
				// Null text gives empty pair lists, an end line of 1 and zero for every other
				// value.
				this.startHashOffsetPairs = new KeyValuePair<int, int>[0];
				this.endHashOffsetPairs = new KeyValuePair<int, int>[0];
				this.absoluteEndLine = 1;
			}
		}

		public CodeSnap(
			int lineNoStart,
			int startLineHash,
			int horizontalStartPosition,
			KeyValuePair<int, int>[] startHashOffsetPairs,
			int lineNoEnd,
			int endLineHash,
			int horizontalEndPosition,
			KeyValuePair<int, int>[] endHashOffsetPairs)
		{
			this.absoluteStartLine = lineNoStart;
			this.startLineHash = startLineHash;
			this.horizontalStartPosition = horizontalStartPosition;
			this.startHashOffsetPairs = startHashOffsetPairs;

			this.absoluteEndLine = lineNoEnd;
			this.endLineHash = endLineHash;
			this.horizontalEndPosition = horizontalEndPosition;
			this.endHashOffsetPairs = endHashOffsetPairs;
		}

		public KeyValuePair<int, int>[] StartHashOffsetPairs
		{
			get { return this.startHashOffsetPairs; }
		}

		public KeyValuePair<int, int>[] EndHashOffsetPairs
		{
			get { return this.endHashOffsetPairs; }
		}

		public int AbsoluteStartLine
		{
			get { return this.absoluteStartLine; }
		}

		public int StartLineHash
		{
			get { return this.startLineHash; }
		}

		public int HorizontalStartPosition
		{
			get { return this.horizontalStartPosition; }
		}

		public int AbsoluteEndLine
		{
			get { return this.absoluteEndLine; }
		}

		public int EndLineHash
		{
			get { return this.endLineHash; }
		}

		public int HorizontalEndPosition
		{
			get { return this.horizontalEndPosition; }
		}

		/// <summary>
		/// Writes "V2;startLine;startHash;startPos;pairs;end;endLine;endHash;endPos;pairs;end". For
		/// example, start 10/5/3 with the pair (7,-1) and end 12/9/0 with no pairs gives
		/// "V2;10;5;3;7;-1;end;12;9;0;end". Both pair arrays must be non-null because they are
		/// enumerated.
		/// </summary>
		public override string ToString()
		{
			var sb = new StringBuilder("V2");
			sb.Append(';');

			sb.Append(string.Join(";", new[]
			{
				this.absoluteStartLine, this.startLineHash, this.horizontalStartPosition
			}));
			sb.Append(';');

			var values = new List<int>();
			foreach (var keyValuePair in this.StartHashOffsetPairs)
			{
				values.Add(keyValuePair.Key);
				values.Add(keyValuePair.Value);
			}
			sb.Append(string.Join(";", values));

			// The separator before "end" is written only when there are pairs, so an empty list
			// does not leave an empty item.
			if (values.Count > 0)
			{
				sb.Append(';');
			}

			sb.Append("end");
			sb.Append(';');
			sb.Append(string.Join(";", new[]
			{
				this.absoluteEndLine, this.endLineHash, this.horizontalEndPosition
			}));
			sb.Append(';');

			values = new List<int>();
			foreach (var keyValuePair in this.EndHashOffsetPairs)
			{
				values.Add(keyValuePair.Key);
				values.Add(keyValuePair.Value);
			}
			sb.Append(string.Join(";", values));

			if (values.Count > 0)
			{
				sb.Append(';');
			}

			sb.Append("end");

			return sb.ToString();
		}

		#region Private

		/// <summary>
		/// Reads items two at a time from start as (hash, offset) pairs and stops at an "end" item,
		/// whose index goes to endPos. endPos stays 0 when no marker is found. A pair is skipped if
		/// either item is not an integer. The marker is tested only at even steps from start, so it
		/// must fall on a pair boundary. The bound of Length - 1 keeps a trailing lone item from
		/// being read as a hash.
		/// </summary>
		private static List<KeyValuePair<int, int>> GetPairs(string[] codeParts, int start, out int endPos)
		{
			endPos = 0;
			var result = new List<KeyValuePair<int, int>>();
			for (int i = start; i < codeParts.Length - 1; i += 2)
			{
				if (codeParts[i] == "end")
				{
					endPos = i;
					break;
				}

				int hash, offset;
				if (int.TryParse(codeParts[i], out hash) && int.TryParse(codeParts[i + 1], out offset))
				{
					result.Add(new KeyValuePair<int, int>(hash, offset));
				}
			}
			return result;
		}

		/// <summary>
		/// In the old layout the first item is one line number, used for both ends. A pair goes to
		/// the start list when its offset is at least 0 and to the end list when it is at most 0,
		/// so a zero offset lands in both. For "4;11;2;12;-3;13;0", the start pairs are
		/// (11,2),(13,0) and the end pairs are (12,-3),(13,0). The hashes and positions stay 0.
		/// </summary>
		private void ParseSource1(string[] codeParts)
		{
			int.TryParse(codeParts[0], out this.absoluteStartLine);

			this.absoluteEndLine = this.absoluteStartLine;

			int endPos;
			var value = GetPairs(codeParts, 1, out endPos);
			var positivePairs = new List<KeyValuePair<int, int>>();
			var negativePairs = new List<KeyValuePair<int, int>>();
			foreach (var pair in value)
			{
				if (pair.Value >= 0)
				{
					positivePairs.Add(pair);
				}

				if (pair.Value <= 0)
				{
					negativePairs.Add(pair);
				}
			}

			this.startHashOffsetPairs = positivePairs.ToArray();
			this.endHashOffsetPairs = negativePairs.ToArray();
		}

		/// <summary>
		/// The fixed fields are indexed directly, so the text needs at least the tag and three
		/// start values. In "V2;10;5;3;7;-1;end;12;9;0;end", GetPairs reads (7,-1) and finds "end"
		/// at index 6, and the end fields are then read from items 7 to 9.
		/// </summary>
		private void ParseSource2(string[] codeParts)
		{
			int.TryParse(codeParts[1], out this.absoluteStartLine);
			int.TryParse(codeParts[2], out this.startLineHash);
			int.TryParse(codeParts[3], out this.horizontalStartPosition);
			int startPos;
			var value = GetPairs(codeParts, 4, out startPos);
			// When no start marker is found, startPos is 0, the start pairs are dropped and the
			// end fields below are read from items 1 to 3, which repeat the start values.
			this.startHashOffsetPairs = startPos > 0 ? value.ToArray() : new KeyValuePair<int, int>[0];

			int.TryParse(codeParts[startPos + 1], out this.absoluteEndLine);
			int.TryParse(codeParts[startPos + 2], out this.endLineHash);
			int.TryParse(codeParts[startPos + 3], out this.horizontalEndPosition);
			int endPos;
			value = GetPairs(codeParts, startPos + 4, out endPos);
			this.endHashOffsetPairs = value.ToArray();
		}

		#endregion
	}
}
