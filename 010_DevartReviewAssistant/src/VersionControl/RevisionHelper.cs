/*
 * Combines file operations across consecutive revisions and derives a parent revision id from a
 * revision id string.
 */
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.VersionControl
{
	public static class RevisionHelper
	{
		public static VCOperationInfo GetRevisionChangeOperationInfo(VCRevisionChange earlierChange, VCRevisionChange laterChange)
		{
			string oldPath = earlierChange.OldRelativeFilePath ?? laterChange.OldRelativeFilePath;
			FileItemOperation resultOperation = GetFileItemOperation(earlierChange.ChangeType, laterChange.ChangeType, !string.IsNullOrEmpty(oldPath));
			return new VCOperationInfo(resultOperation, oldPath);
		}

		public static VCOperationInfo GetFileItemOperationInfo(FileItem earlierChange, FileItem laterChange)
		{
			string oldPath = earlierChange.OldRelativePath ?? laterChange.OldRelativePath;
			var resultOperation = GetFileItemOperation(earlierChange.Operation, laterChange.Operation, !string.IsNullOrEmpty(oldPath));
			return new VCOperationInfo(resultOperation, oldPath);
		}

		/// <summary>
		/// Equal operations stay as they are. Added then Modified without a rename stays Added. A
		/// later Added after anything else becomes Modified, so Removed then Added gives Modified.
		/// In every other case the later operation wins.
		/// </summary>
		public static FileItemOperation GetFileItemOperation(FileItemOperation earlierOperation, FileItemOperation laterOperation, bool isRenamed)
		{
			if (earlierOperation != laterOperation)
			{
				if (!isRenamed && earlierOperation == FileItemOperation.Added && laterOperation == FileItemOperation.Modified)
					return FileItemOperation.Added;
				if (laterOperation == FileItemOperation.Added)
					return FileItemOperation.Modified;
			}

			return laterOperation;
		}

		/// <summary>
		/// Shelveset ids defer to VCShelveset's base and give empty when it has none. Otherwise the
		/// first digit splits a prefix from a number, which is decremented: "r52" gives "r51". "0",
		/// a tail like "5a", a value too large for int, or no digits at all give empty.
		/// </summary>
		public static string GetParentRevisionId(string revisionId)
		{
			if (!string.IsNullOrEmpty(revisionId))
			{
				VCShelveset vsChangeset = VCShelveset.Parse(revisionId);
				if (vsChangeset != null)
				{
					var parent = vsChangeset.GetBase;
					if (parent == null)
						return string.Empty;
					return parent.ToRevisionId();
				}

				// for subversion parent revision is revisionId - 1.
				int digitStart = -1;
				for (int i = 0; i < revisionId.Length; i++)
				{
					if (char.IsDigit(revisionId[i]))
					{
						digitStart = i;
						break;
					}
				}
				if (digitStart >= 0)
				{
					string prefix = revisionId.Substring(0, digitStart);
					int idInt;
					bool isValidNumber = int.TryParse(revisionId.Substring(digitStart, revisionId.Length - digitStart), out idInt);
					if (isValidNumber && idInt > 0)
						return prefix + (idInt - 1);
				}

				// rest repos return empty.
			}
			return string.Empty;
		}
	}
}
