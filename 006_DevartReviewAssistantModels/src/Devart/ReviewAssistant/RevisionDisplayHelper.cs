/*
 * Formats revision identifiers for display. An empty identifier returns Resources_En.WC, and a
 * parsed shelveset gives Resources_En.Base or its name. fullIdentifier returns the result uncut;
 * otherwise anything over 12 characters is shortened.
 */
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant
{
	public static class RevisionDisplayHelper
	{
		public static string GetRevisionStr(string revisionId)
		{
			return GetRevisionStr(revisionId, false, false);
		}

		public static string GetRevisionFileTitlePrefix(string revisionId)
		{
			VCShelveset shelveset = VCShelveset.Parse(revisionId);
			return (shelveset != null) ? (shelveset.DisplayPrefix + ".") : "";
		}

		public static string GetRevisionStr(string revisionId, bool withPrefix, bool fullIdentifier = false)
		{
			if (string.IsNullOrEmpty(revisionId))
				return Resources_En.WC;

			VCShelveset shelveset = VCShelveset.Parse(revisionId);
			if (shelveset != null)
			{
				if (shelveset.IsBase)
					return Resources_En.Base;
				revisionId = shelveset.Name;
			}

			if (fullIdentifier)
				return revisionId;

			// sha1 и p4cl режутся до 12 символов, остальное выводится полностью
			if (revisionId.Length > 12)
			{
				// Example: a 40-character identifier becomes its first 12 characters. A shelveset
				// name that is cut also gets "..." appended. Trim drops any spaces at the cut.
				revisionId = revisionId.Substring(0, 12).Trim();
				if (shelveset != null)
					revisionId += "...";
			}

			if (withPrefix)
				revisionId = Resources_En.Revision + revisionId;

			return revisionId;
		}
	}
}
