/*
 * Supplies its own not-found message and always opens as a comparison. When a left path exists,
 * the older file key becomes the base, and the current file key, built with an empty argument, is
 * shown against it.
 */
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant
{
	sealed class MissingFileOpenAction : FileItemOpenAction
	{
		protected override string GetNotFoundMessage()
		{
			return Resources.Strings.FileCanNotBeOpened;
		}

		protected override bool CanOpen(RevisionRangeOperationInfo itemInfo)
		{
      string oldPath = GetLeftRevisionId(itemInfo, false);
      // A null left path stops the open; an empty one keeps the previous base key.
      if (oldPath == null)
        return false;

			if (oldPath.Length > 0)
			{
				itemInfo.BaseFileKey = GetOldFileKey(itemInfo, oldPath);
			}
			itemInfo.FileKey = GetFileKey(itemInfo, string.Empty);
      
      itemInfo.ComparisonUsage = RevisionActionBase.ComparisonUsage.Always;
      return true;
		}
	}
}
