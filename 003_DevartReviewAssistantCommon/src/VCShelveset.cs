/*
 * Represents a shelveset by name and author and converts it to and from a revision id string.
 * Parse accepts ids that begin with Keywords.ShelvePrefix or Keywords.OldShelvePrefix, setting
 * IsBase only for the old prefix, and ToRevisionId writes the prefix back from IsBase. Author and
 * name are escaped so that colons and semicolons inside them cannot break the colon split in
 * Parse. GetBase makes a copy marked as base, and DisplayPrefix chooses a column label from the
 * same flag.
 */
using System;
using System.Globalization;

namespace Devart.ReviewAssistant.Common
{
	public sealed class VCShelveset : IEquatable<VCShelveset>
	{
		/// <summary>
		/// Characters Escape encodes; backslash must stay first so the backslashes added for ':'
		/// and ';' are not escaped again.
		/// </summary>
		private static readonly char[] Escaped = { '\\', ':', ';' };

		private string author;
		private string name;
		private bool isBase;

		public VCShelveset(string name, string author)
		{
			SetName(name);
			SetAuthor(author);
		}

		public string Author
		{
			get { return author; }
		}
		private void SetAuthor(string value)
		{
			author = value;
		}
		public string Name
		{
			get { return name; }
		}
		private void SetName(string value)
		{
			name = value;
		}
		public bool IsBase
		{
			get { return isBase; }
		}
		private void SetIsBase(bool value)
		{
			isBase = value;
		}

		/// <summary>
		/// Custom-shelveset label when IsBase is false, initiated-review label when it is true.
		/// </summary>
		public string DisplayPrefix
		{
			get
			{
				if (!this.IsBase)
				{
					return ViewModels.ColumnInfos.VersionControlProvider.ShelvesetColumnInfo.CustomShelvesetPrefixDisplayName;
				}
				else
				{
					return ViewModels.ColumnInfos.VersionControlProvider.ShelvesetColumnInfo.InitiatedReviewShelvesetPrefixDisplayName;
				}
			}
		}

		/// <summary>
		/// A new instance with IsBase true for a non-base shelveset; null when this one is already
		/// base.
		/// </summary>
		public VCShelveset GetBase
		{
			get
			{
				if (!this.IsBase)
				{
					var baseCopy = new VCShelveset(this.Name, this.Author);
					baseCopy.SetIsBase(true);
					return baseCopy;
				}

				return null;
			}
		}

		public static VCShelveset Parse(string revisionId)
		{
			if (!string.IsNullOrEmpty(revisionId))
			{
				// Ordinal test at index 0; the current prefix is checked before the old one.
				var isBase = revisionId.IndexOf(Keywords.ShelvePrefix, StringComparison.Ordinal) == 0;
				var isOld = false;
				if (!isBase && revisionId.IndexOf(Keywords.OldShelvePrefix, StringComparison.Ordinal) == 0)
				{
					isBase = true;
					isOld = true;
				}

				if (isBase)
				{
					var author = string.Empty;
					// A limit of four parts keeps any further colons inside the name part.
					var parts = revisionId.Split(new char[] { ':' }, 4);
					string name;
					// Without the separator keyword in the second part, everything after the first
					// colon becomes the name, with an empty author and no unescaping.
					if (parts.Length == 4 && parts[1] == Keywords.ShelveAuthorSeparator)
					{
						author = Unescape(parts[2], true);
						name = Unescape(parts[3], true);
					}
					else
					{
						name = revisionId.Substring(revisionId.IndexOf(':') + 1);
					}
					var result = new VCShelveset(name, author);
					// IsBase comes from isOld alone: an id with the current prefix parses with
					// IsBase false.
					result.SetIsBase(isOld);
					return result;
				}
			}

			return null;
		}

		public static string ToRevisionId(string name, string author)
		{
			var shelveset = new VCShelveset(name, author);
			return shelveset.ToRevisionId();
		}

		public string ToRevisionId()
		{
			// The prefix from IsBase, the separator keyword, then ':' and the escaped author and
			// ':' and the escaped name; a null author is written as empty.
			return string.Format(CultureInfo.InstalledUICulture, "{0}{1}{4}{2}{4}{3}", IsBaseString, Keywords.ShelveAuthorSeparator,
				 Escape(Author, false), Escape(Name, false), ':');
		}

		public string ToDisplayString(int maxLength, bool withPrefix)
		{
			var value = Name;
			if (value.Length > maxLength)
			{
				// "ab cdef" with maxLength 6 is cut to "ab ", trimmed to "ab" and given "...",
				// giving "ab...".
				value = value.Substring(0, maxLength - 3).Trim() + "...";
			}

			if (withPrefix)
			{
				value = IsBaseString + value;
			}

			return value;
		}

		public override string ToString()
		{
			return ToRevisionId();
		}

		/// <summary>
		/// Equal when name, author and IsBase all match.
		/// </summary>
		public bool Equals(VCShelveset other)
		{
			return other != null && Name == other.Name && IsBase == other.IsBase && Author == other.Author;
		}

		/// <summary>
		/// Same routine as Escape; Parse passes true to reverse the encoding.
		/// </summary>
		private static string Unescape(string source, bool backwards)
		{
			return Escape(source, backwards);
		}

		private static string Escape(string source, bool backwards)
		{
			if (string.IsNullOrEmpty(source))
			{
				return string.Empty;
			}

			foreach (var escapedChar in Escaped)
			{
				var escaped = string.Format(CultureInfo.InvariantCulture, "\\u{0:D4}", (int)escapedChar);
				var normal = new string(escapedChar, 1);
				if (backwards)
				{
					source = source.Replace(escaped, normal);
				}
				else
				{
					source = source.Replace(normal, escaped);
				}
			}

			return source;
		}

		/// <summary>
		/// ShelvePrefix when IsBase is false and OldShelvePrefix when it is true, matching how
		/// Parse sets IsBase.
		/// </summary>
		private string IsBaseString
		{
			get
			{
				if (!IsBase)
				{
					return Keywords.ShelvePrefix;
				}
				else
				{
					return Keywords.OldShelvePrefix;
				}
			}
		}
	}
}
