/*
 * Maps stored review-comment anchors onto the current text of a file, and builds new anchors from
 * spans in that text. Each line is reduced to a whitespace-insensitive hash, and only hashes that
 * occur once in the file act as anchors. A CodeSnap keeps the start and end lines, the hashes of
 * those lines, indent-relative columns, and up to two nearby anchors with offsets for each end.
 * Resolution tries anchors first, then the caller's previous span, then the stored line numbers,
 * scoring candidates so the best match wins.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public class PositionResolver
	{
		private PositionResolver() {}

		public static readonly PositionResolver Instance = new PositionResolver();
		/// <summary>
		/// Every whitespace character inside a line hashes as a space, so tabs and spaces between
		/// tokens are interchangeable.
		/// </summary>
		static readonly int SpaceHashCode = ' '.GetHashCode();

		static PositionsSynchronizer Positions
		{
			get
			{ return Storage.Instance.Positions; }
		}

		/// <summary>
		/// An all-whitespace line returns its full length.
		/// </summary>
		public static int GetNumberWhiteSpace(string line)
		{
			var charCategory = 0;
			foreach (var ch in line)
			{
				if (!Char.IsWhiteSpace(ch)) break;
				charCategory++;
			}
			return charCategory;
		}

		/// <summary>
		/// Returns -1 when the comment has no stored positions. Each position scores 1 for a
		/// matching revision (null treated as empty) and 2 when one of its start anchors is a
		/// unique line in the file; the candidate line is then that line plus the anchor's offset,
		/// otherwise the stored start line. The first position always sets a candidate, a score of
		/// 3 ends the search, and once a score above 1 exists, other-revision positions are
		/// skipped.
		/// </summary>
		public int GetLineNumber(string filePath, string revisionId, Guid commentId)
		{
			int numberLineCodeSnap, evaluation;
			var listCommentPosition = Positions.GetCommentPositions(commentId);

			var numberLine = -1;
			evaluation = -1;
			revisionId = revisionId ?? string.Empty;
			if (listCommentPosition.Count > 0)
			{
				int numberLineCodeSnapOld;
				var listLine = EncodingHelper.GetText(filePath);

				Dictionary<int,int> key2LineByStartHash;
				int numberLineHash;
				int?[] arrayHashLine;

				CalculateHash(listLine, out arrayHashLine, out key2LineByStartHash);
				foreach (CommentPosition commentPosition in listCommentPosition)
				{
					numberLineCodeSnapOld = commentPosition.CodeSnap.AbsoluteStartLine;
					numberLineCodeSnap = 0;
					if ((commentPosition.Revision ?? string.Empty) == revisionId)
					{
						numberLineCodeSnap += 1;
					}
					else if (evaluation > 1) { continue; }

					foreach (KeyValuePair<int, int> StartHashLine in commentPosition.CodeSnap.StartHashOffsetPairs)
					{
						if (key2LineByStartHash.TryGetValue(StartHashLine.Key, out numberLineHash))
						{
							numberLineCodeSnapOld = numberLineHash + StartHashLine.Value;
							numberLineCodeSnap += 2;
							break;
						}
					}
					if (numberLineCodeSnap > evaluation)
					{
						numberLine = numberLineCodeSnapOld;
						evaluation = numberLineCodeSnap;
						if (evaluation == 3)
						{
							break;
						}
					}
				}
			}
			return numberLine;
		}

		/// <summary>
		/// Reads every revision when ShowAllComments is set and the file's revision otherwise; the
		/// result has one entry per stored comment.
		/// </summary>
		public Dictionary<Guid, TextSpan> GetCommentsWithPositions(FileItemPath fileItemPath, string[] text, Dictionary<Guid, TextSpan> prevPositions, bool updateOnlyNewPositions)
		{
			TextSpan textSpan;
			List<CommentPosition> listCommentPosition;
			Guid commentId;
			var textSpans = new Dictionary<Guid, TextSpan>();

			var commentPositions = Positions.GetCommentsWithPositions(fileItemPath.Repository, fileItemPath.RelativePath, fileItemPath.ShowAllComments ? string.Empty : fileItemPath.RevisionId);
			if (prevPositions == null)
			{
				updateOnlyNewPositions = false;
			}

			if (commentPositions.Count > 0)
			{
				var newHashLines = PositionsHashLines(text);
				foreach (var pair in commentPositions)
				{
					commentId = pair.Key;
					listCommentPosition = pair.Value;
					textSpan = null;

					// Existing spans are reused only when updating new comments alone; a null
					// prevPositions forces full resolution above, which also keeps this lookup off
					// null.
					if (!updateOnlyNewPositions || !prevPositions.TryGetValue(commentId, out textSpan))
					{
						if (listCommentPosition == null || listCommentPosition.Count == 0)
						{
							textSpan = new TextSpan(0);
						}
						else
						{
							// The fallback order is: anchors of all stored positions, then the
							// previous span clamped to this text, then the first position's raw
							// line numbers, which always yields a span.
							textSpan = ResolveByHashValue(listCommentPosition, newHashLines, text);
							if (textSpan == null)
							{
								textSpan = ResolveByLineNumber(text, prevPositions, commentId);
							}
							if (textSpan == null)
							{
								textSpan = ResolveBySnapshot(listCommentPosition[0].CodeSnap, text);
							}
						}
					}
					textSpans[commentId] = textSpan;
				}
			}
			return textSpans;
		}

		public void SetCommentPositions(FileItemPath fileItemPath, string[] text, Dictionary<Guid, TextSpan> commentPositions)
		{
			var listCodeSnap = ResolveCommentPositions(fileItemPath, text, commentPositions);
			if (listCodeSnap != null)
			{
				Positions.SetCommentPositions(listCodeSnap);
			}
		}

		/// <summary>
		/// Returns null when storage is empty or the path or repository is missing; every entry
		/// gets the same creation and modification time.
		/// </summary>
		public List<CommentPosition> ResolveCommentPositions(FileItemPath fileItemPath, string[] text, Dictionary<Guid, TextSpan> commentPositions)
		{
			if (Storage.Instance.IsEmpty || fileItemPath == null || fileItemPath.Repository == null)
			{
				return null;
			}
			var timeNow = DateTimeHelper.Now;
			int startLine, endLine, lineIndex, offset;
			int startHash, startColumn, endHash, endColumn;
			TextSpan textSpan;
			Guid commentId;
			var hashCodeLines = RecalculateHash(text);
			var listCodeSnap = new List<CommentPosition>();
			foreach (var commentPosition in commentPositions)
			{
				commentId = commentPosition.Key;
				textSpan = commentPosition.Value;
				startLine = textSpan.StartPosition.LineIndex;
				endLine = textSpan.EndPosition.LineIndex;
				var startKeys = new List<KeyValuePair<int, int>>();
				var endKeys = new List<KeyValuePair<int, int>>();

				if (text.Length != 0)
				{
					lineIndex = endLine;
					offset = 0;
					if (endLine > startLine + 1)
					{
						lineIndex--;
						offset++;
					}

					while (lineIndex < hashCodeLines.Length)
					{
						var line = hashCodeLines[lineIndex];
						if (line != null)
						{
							endKeys.Add(new KeyValuePair<int, int>(line.Value, offset));
							if (endKeys.Count > 1)
								break;
						}

						lineIndex++;
						offset--;
					}

					// Start anchors mirror this upward, so an anchor two lines above the start
					// line gets offset 2.
					lineIndex = startLine;
					offset = 0;

					while (lineIndex >= 0)
					{
						var line = hashCodeLines[lineIndex];
						if (line != null)
						{
							startKeys.Add(new KeyValuePair<int, int>(line.Value, offset));
							if (startKeys.Count > 1)
								break;
						}

						lineIndex--;
						offset++;
					}
				}

				startHash = 0;
				startColumn = 0;
				endHash = 0;
				endColumn = 0;

				// Columns are stored relative to the first non-whitespace character, and
				// resolution adds the current indent back, so re-indenting does not shift them.
				if (text.Length != 0)
				{
					startHash = CalculateHashCode(text, startLine);
					startColumn = textSpan.StartPosition.ColumnIndex - GetNumberWhiteSpace(text[startLine]);
					endHash = CalculateHashCode(text, endLine);
					endColumn = textSpan.EndPosition.ColumnIndex - GetNumberWhiteSpace(text[endLine]);
				}

				var codeSnap = new CodeSnap(startLine, startHash, startColumn, startKeys.ToArray(), endLine, endHash, endColumn, endKeys.ToArray());
				var commentPosition1 = new CommentPosition
				{
					Context = Storage.Instance,
					Revision = fileItemPath.RevisionId,
					CodeSnap = codeSnap,
					CommentId = commentId
				};
				commentPosition1.RowInfo.Created = timeNow;
				commentPosition1.RowInfo.Modified = timeNow;
				listCodeSnap.Add(commentPosition1);
			}
			return listCodeSnap;
		}

		/// <summary>
		/// Builds a snapshot from the previous span against the current lines themselves. For lines
		/// still in range the hash checks pass, so the old columns are reapplied, clamped to the
		/// text. Returns null when the comment has no previous span.
		/// </summary>
		TextSpan ResolveByLineNumber(string[] lines, Dictionary<Guid, TextSpan> positions, Guid commentId)
		{
			if (positions == null)
			{
				return null;
			}
			positions.TryGetValue(commentId, out var textSpan);

			if (textSpan == null)
			{
				return null;
			}
			var startLineNumber = textSpan.StartPosition.LineIndex;
			var endLineNumber = textSpan.EndPosition.LineIndex;
			var codeSnap = new CodeSnap(startLineNumber,CalculateHashCode(lines, startLineNumber),
				textSpan.StartPosition.ColumnIndex - GetLineIndent(lines, startLineNumber),
				new KeyValuePair<int, int>[0],
				endLineNumber, CalculateHashCode(lines, endLineNumber),
				textSpan.EndPosition.ColumnIndex - GetLineIndent(lines, endLineNumber), new KeyValuePair<int, int>[0]
			);
			textSpan = ResolveByCodeSnap(codeSnap, lines, startLineNumber, endLineNumber).Item1;
			return textSpan;
		}

		int GetLineIndent(string[] lines, int lineNumber)
		{
			if (lines == null || lineNumber >= lines.Length || lineNumber < 0)
			{
				return 0;
			}
			return GetNumberWhiteSpace(lines[lineNumber]);
		}

		/// <summary>
		/// Out-of-range lines or a null array give 0 instead of throwing.
		/// </summary>
		int CalculateHashCode(string[] lines, int lineNumber)
		{
			if (lines == null || lineNumber >= lines.Length || lineNumber < 00)
			{
				return 0;
			}
			return GetHash(lines[lineNumber].Trim());
		}

		/// <summary>
		/// Keeps the highest-scoring position, and the earlier one wins ties; null means no
		/// position had any anchor present.
		/// </summary>
		TextSpan ResolveByHashValue(List<CommentPosition> listCodeSnap, Dictionary<int, int> hashLine, string[] lines)
		{
			var bestEstimate = int.MinValue;
			TextSpan textSpan = null;

			foreach (var codeSnap in listCodeSnap)
			{
				var pair = TryResolveByHash(codeSnap.CodeSnap, hashLine, lines);
				var currentTextSpan = pair.Item1;
				var estimate = pair.Item2;
				if (currentTextSpan != null && estimate > bestEstimate)
				{
					textSpan = currentTextSpan;
					bestEstimate = estimate;
				}
			}

			return textSpan;
		}

		Tuple<TextSpan, int> TryResolveByHash(CodeSnap codeSnap, Dictionary<int, int> hashLine, string[] lines)
		{
			var estimate = 0;

			var startLine = -1;
			var endLine = -1;

			startLine = FirstOrDefault(codeSnap.StartHashOffsetPairs, -1, hashLine);
			if (startLine >= 0)
			{
				endLine = FirstOrDefault(codeSnap.EndHashOffsetPairs, startLine, hashLine);
				estimate += 10;
			}
			else endLine = FirstOrDefault(codeSnap.EndHashOffsetPairs, -1, hashLine);

			if (endLine >= 0)
				estimate += 10;
			else
			{
				if (startLine < 0)
					return Tuple.Create((TextSpan)null, 00);
				endLine = startLine - codeSnap.AbsoluteStartLine + codeSnap.AbsoluteEndLine;
			}

			if (startLine < 0)
				startLine = endLine - codeSnap.AbsoluteEndLine + codeSnap.AbsoluteStartLine;

			var res = ResolveByCodeSnap(codeSnap, lines, startLine, endLine);
			return Tuple.Create(res.Item1, res.Item2 + estimate);
		}

		TextSpan ResolveBySnapshot(CodeSnap codeSnap, string[] lines)
		{
			return ResolveByCodeSnap(codeSnap, lines, codeSnap.AbsoluteStartLine, codeSnap.AbsoluteEndLine).Item1;
		}

		/// <summary>
		/// Clamps the requested lines into the text and scores the fit: 2 for a start inside the
		/// text, 5 for an end inside it (2 if clamped from past the end), and 5 for each line whose
		/// hash still matches. A mismatched start falls back to the first non-whitespace character
		/// and a mismatched end to the line's end.
		/// </summary>
		Tuple<TextSpan, int> ResolveByCodeSnap(CodeSnap codeSnap, string[] lines, int startLine, int endLine)
		{
			var estimate = 00;

			if (lines == null || lines.Length == 00)
				lines = new[] { string.Empty };
			int linesCount = lines.Length;

			if (startLine < 0)
				startLine = 00;
			else if (startLine < linesCount)
				estimate += 2;
			else
			{
				startLine = linesCount - 1;
			}

			if (endLine < startLine)
				endLine = startLine;
			else if (endLine >= linesCount)
			{
				endLine = linesCount - 1;
				estimate += 2;
			}
			else estimate += 5;

			int startPosition = codeSnap.HorizontalStartPosition;
			if (codeSnap.StartLineHash == CalculateHashCode(lines, startLine))
				estimate += 5;
			else
			{
				startPosition = 00;
			}

			startPosition += GetNumberWhiteSpace(lines[startLine]);
			startPosition = Math.Max(startPosition, 00);

			int endPosition = codeSnap.HorizontalEndPosition;
			if (codeSnap.EndLineHash == CalculateHashCode(lines, endLine))
				estimate += 5;
			else
				endPosition = lines[endLine].Length;

			endPosition += GetNumberWhiteSpace(lines[endLine]);
			if (endPosition < 0)
			{
				endPosition = 0;
			}
			endPosition = Math.Min(endPosition, lines[endLine].Length);

			var startPos = new TextPosition(startLine, startPosition);
			var endPos = new TextPosition(endLine, endPosition);

			return Tuple.Create(new TextSpan(startPos, endPos), estimate);
		}

		/// <summary>
		/// Returns the line of the first anchor present (its line plus offset), skipping results
		/// above firstLineFound when that is non-negative.
		/// </summary>
		int FirstOrDefault(KeyValuePair<int, int>[] keyValuePairs, int firstLineFound, Dictionary<int, int> hashLine)
		{
			foreach (var keyValuePair in keyValuePairs)
			{
				if (hashLine.TryGetValue(keyValuePair.Key, out var sLine))
				{
					var eLine = sLine + keyValuePair.Value;

					if (firstLineFound < 0 || eLine >= firstLineFound)
						return eLine;
				}
			}

			return -1;
		}

		int?[] RecalculateHash(string[] text)
		{
			CalculateHash(text, out var hash2Line, out _);
			return hash2Line;
		}

		Dictionary<int, int> PositionsHashLines(string[] lines)
		{
			CalculateHash(lines, out _, out var key2LineByStartHash);

			var keys = new int[key2LineByStartHash.Count];
			key2LineByStartHash.Keys.CopyTo(keys, 0);
			foreach (var k in keys)
			{
				if (key2LineByStartHash[k] < 0)
					key2LineByStartHash.Remove(k);
			}

			return key2LineByStartHash;
		}

		/// <summary>
		/// Lines shorter than three characters after trimming, such as lone braces, get no hash.
		/// Every occurrence of a repeated hash is nulled in the array and removed from the map;
		/// example: two identical "return null;" lines both become null, and neither can anchor a
		/// position.
		/// </summary>
		void CalculateHash(string[] lines, out int?[] hashLines, out Dictionary<int, int> key2LineByStartHash)
		{
			hashLines = Array.ConvertAll(lines, line =>
			{
				line = line.Trim();
				if (line.Length < 3)
					return (int?)null;
				return GetHash(line);
			});

			key2LineByStartHash = new Dictionary<int, int>();
			int i;
			var rejectedHash = new HashSet<int>();

			for (i = 0; i < hashLines.Length; i++)
			{
				var hash = hashLines[i];

				if (hash != null)
				{
					if (key2LineByStartHash.TryGetValue(hash.Value, out var prevLine))
					{
						rejectedHash.Add(hash.Value);

						if (prevLine >= 0)
						{
							hashLines[prevLine] = null;
							key2LineByStartHash[hash.Value] = -1;
						}

						hashLines[i] = null;
					}
					else
					{
						key2LineByStartHash.Add(hash.Value, i);
					}
				}
			}

			foreach (var hash in rejectedHash)
			{
				key2LineByStartHash.Remove(hash);
			}
		}
		/// <summary>
		/// Leading and trailing whitespace is skipped and each inner run counts as one space, so "a
		/// b" and "a b" hash alike; characters alternate between two accumulators that are combined
		/// at the end.
		/// </summary>
		int GetHash(string text)
		{
			int i, l;

			var hash1 = 352654597;
			var hash2 = hash1;

			// Skip initial whitespaces.

			for (i = 0; i < text.Length; i++)
			{
				if (!Char.IsWhiteSpace(text[i]))
					break;
			}

			if (i < text.Length)
			{
				// Skip trailing whitespace at the end of the string.
				for (l = text.Length - 1; l > 0; l--)
				{
					if (!Char.IsWhiteSpace(text[l]))
						break;
				}

				var hash1Active = false;
				var lastCharIsSpace = false;

				// Runs of whitespace in the middle of the line count as a single space.
				for (; i <= l; i++)
				{
					var ch = text[i];
					var currentCharIsSpace = Char.IsWhiteSpace(ch);

					if (currentCharIsSpace && lastCharIsSpace)
						continue;

					var chHashCode = currentCharIsSpace ? SpaceHashCode : ch.GetHashCode();
					lastCharIsSpace = currentCharIsSpace;
					if (hash1Active)
					{
						hash1 = CalculateHash(hash1, chHashCode);
					}
					else
					{
						hash2 = CalculateHash(hash2, chHashCode);
					}

					hash1Active = !hash1Active;
				}
			}

			return hash1 + hash2 * 1566083941;
		}

		/// <summary>
		/// Multiplies the accumulator by 33 through shift and add, adds it shifted right by 27,
		/// then XORs in the character hash; overflow wraps.
		/// </summary>
		int CalculateHash(int value, int charHashCode)
		{
			return ((value << 5) + value + ((int)(value >> 27))) ^ charHashCode;
		}
	}
}
