/*
 * Text utilities for comment text: marking which characters belong to hyperlinks, splitting into
 * lines and words, estimating wrapped line counts, truncating, flattening to one line and
 * searching. The static constructor builds the newline separators and the hyperlink regex before
 * any method runs. GetCharStyles runs that regex, trims each match with GetLinkWithoutHtmlTags and
 * returns one style per character, which GetPlainText then walks in step with the text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Devart.ReviewAssistant.Common
{
	public enum FormattedTextStyles
	{
		None,
		Ignore,
		Hyperlink,
	}

	public static class TextHelper
	{
		/// <summary>
		/// Line separators: CR, LF and the Unicode line and paragraph separators.
		/// </summary>
		private static readonly char[] newLineChars = { '\r', '\n', '\u2028', '\u2029' };
		private static readonly string[] newLines;
		private static readonly Dictionary<FormattedTextStyles, Regex> styleRegex;

		[SuppressMessage("Microsoft.Performance", "CA1810:InitializeReferenceTypeStaticFieldsInline", Justification = "Static fields must be initialized here.")]
		static TextHelper()
		{
			newLines = new string[newLineChars.Length + 1];
			// "\r\n" goes first because Split prefers the earlier separator at a position, so CRLF
			// splits once instead of leaving an empty line between CR and LF.
			newLines[0] = "\r\n";
			for (int i = 0; i < newLineChars.Length; i++)
			{
				newLines[i + 1] = newLineChars[i].ToString();
			}

			// Matches either an ahref or bhref tag pair with its content, or a bare http, ftp or
			// https address with a dotted host and an optional path.
			const string hyperlinkPattern =
				@"<(ahref|bhref)=([^>])*?>([.\r\n]*?)</\1>|(http|ftp|https)://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?";

			styleRegex = new Dictionary<FormattedTextStyles, Regex>
			{
				{
					FormattedTextStyles.Hyperlink,
					new Regex(hyperlinkPattern, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace)
				},
			};
		}

		[SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", Justification = "Parsing URL string.")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "We rethrow all exceptions to our exception helper class.")]
		[SuppressMessage("Microsoft.Design", "CA1002:DoNotExposeGenericLists", Justification = "We cannot use ReadOnlyCollection here.")]
		public static List<FormattedTextStyles> GetCharStyles(string text)
		{
			// Match indexes refer to this padded string; the two extra entries are removed at the
			// end so the result has exactly one style per original character.
			text = '\t' + text + '\t';

			var buffer = new List<FormattedTextStyles>(text.Length);
			for (int i = 0; i < text.Length; i++)
			{
				buffer.Add(FormattedTextStyles.None);
			}

			foreach (Match match in styleRegex[FormattedTextStyles.Hyperlink].Matches(text))
			{
				var link = GetLinkWithoutHtmlTags(match.Value);

				if (string.IsNullOrEmpty(link))
				{
					continue;
				}

				try
				{
					// Only text the Uri constructor accepts as an absolute URI is styled; anything
					// else is skipped.
					new Uri(link);
				}
				catch
				{
					continue;
				}

				// Styles link.Length characters from the match start, so when the link was trimmed
				// the rest of the match stays None.
				for (int j = match.Index; j < match.Index + link.Length; j++)
				{
					buffer[j] = FormattedTextStyles.Hyperlink;
				}
			}

			buffer.RemoveAt(0);
			buffer.RemoveAt(buffer.Count - 1);

			return buffer;
		}

		/// <summary>
		/// Counts each bracket pair in "()[]{}&lt;&gt;": even indexes open, odd ones close, and
		/// index / 2 picks the pair. At the first closer with no open partner before it the text is
		/// cut there; for example "a.com/x)y" returns "a.com/x".
		/// </summary>
		private static string GetLinkWithoutHtmlTags(string link)
		{
			var bracketCounters = new int[4];

			for (int i = 0; i < link.Length; i++)
			{
				var index = "()[]{}<>".IndexOf(link[i]);
				if (index >= 0)
				{
					if (index % 2 == 0)
					{
						bracketCounters[index / 2]++;
					}
					else if (bracketCounters[index / 2]-- == 0)
					{
						return link.Substring(0, i);
					}
				}
			}

			return link;
		}

		public static string[] GetLines(string text)
		{
			// Null gives an empty array and empty text gives one empty line; "a\r\nb" gives ["a",
			// "b"].
			return text != null ? text.Split(newLines, StringSplitOptions.None) : new string[0];
		}

		public static string[] GetWords(string text)
		{
			var words = new List<string>();

			if (text != null)
			{
				int wordStartIndex = -1;

				// Running one past the end flushes a word that reaches the end of the text; any
				// whitespace run separates words, so no empty words are returned.
				for (int i = 0; i <= text.Length; i++)
				{
					if (i == text.Length || char.IsWhiteSpace(text[i]))
					{
						if (wordStartIndex >= 0)
						{
							words.Add(text.Substring(wordStartIndex, i - wordStartIndex));
							wordStartIndex = -1;
						}
					}
					else if (wordStartIndex < 0)
					{
						wordStartIndex = i;
					}
				}
			}

			return words.ToArray();
		}

		/// <summary>
		/// One line plus one per '\n', and with maxWidth above zero one more each time the current
		/// line passes maxWidth; "abcde" with maxWidth 2 gives 3. Null gives 1.
		/// </summary>
		public static int GetLineCount(string text, int maxWidth = 0)
		{
			var result = 1;
			if (text == null)
			{
				return result;
			}

			var length = 0;
			foreach (var currentChar in text)
			{
				if (currentChar == '\n')
				{
					length = 0;
					result++;
				}
				else
				{
					length++;
				}

				if (maxWidth > 0 && length > maxWidth)
				{
					result++;
					length -= maxWidth;
				}
			}
			return result;
		}

		public static string GetBriefText(string text, int maxLength)
		{
			if (string.IsNullOrEmpty(text) || text.Length <= maxLength)
			{
				return text;
			}
			// Keeps maxLength - 3 characters plus "...", so "abcdefgh" with 6 gives "abc..."; a
			// longer text needs maxLength of at least 3, or Substring throws.
			return text.Substring(0, maxLength - 3) + "...";
		}

		[SuppressMessage("Microsoft.Naming", "CA1702:CompoundWordsShouldBeCasedCorrectly", Justification = "Method name is correct.")]
		public static string GetPlainText(string text, bool withoutLineBreaks)
		{
			if (string.IsNullOrEmpty(text))
			{
				return string.Empty;
			}

			// styles holds exactly one entry per character of text, so index i addresses both.
			var styles = GetCharStyles(text);
			var builder = new StringBuilder(text.Length);
			bool isPreviousCharValid = false;

			for (int i = 0; i < styles.Count; i++)
			{
				if (styles[i] != FormattedTextStyles.Ignore)
				{
					if (withoutLineBreaks)
					{
						// Each run of line breaks becomes one space, and only after a kept
						// character: "a\r\n\r\nb" becomes "a b", and leading breaks add nothing.
						var isNextCharValid = Array.IndexOf(newLineChars, text[i]) < 0;

						if (isNextCharValid)
						{
							builder.Append(text[i]);
						}
						else if (isPreviousCharValid)
						{
							builder.Append(' ');
						}

						isPreviousCharValid = isNextCharValid;
					}
					else
					{
						builder.Append(text[i]);
					}
				}
			}

			return builder.ToString();
		}

		public static bool Contains(string target, string value, bool wholeWord, bool ignoreCase)
		{
			target = target ?? string.Empty;
			value = value ?? string.Empty;

			if (ignoreCase)
			{
				// Both strings are lowered with the current culture, so the later match can stay
				// case-sensitive.
				target = target.ToLower(CultureInfo.CurrentCulture);
				value = value.ToLower(CultureInfo.CurrentCulture);
			}

			if (wholeWord)
			{
				// The value must follow a word boundary, whitespace or '.', and be followed by one
				// of these or the end: "net" matches in "asp.net" but not in "internet".
				var wholeWordPattern = @"(?<=\b|\s|\.)" + Regex.Escape(value) + @"(?=\b|\s|\.|$)";
				return Regex.IsMatch(target, wholeWordPattern, RegexOptions.None);
			}
			else
			{
				// Ordinal substring test; an empty value matches any target.
				return target.Contains(value);
			}
		}
	}
}
