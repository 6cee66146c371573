/*
 * Supplies its own not-found message and lets an item open as long as a left-side path is found,
 * pointing the item at the older file key when that path is not empty.
 */
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant
{
	sealed class AddLaterFileOpenAction : FileItemOpenAction
	{
		protected override string GetNotFoundMessage()
		{
			return Resources.Strings.FileCanBeAddedLater;
		}

		protected override bool CanOpen(RevisionRangeOperationInfo itemInfo)
		{
      string oldPath = GetLeftRevisionId(itemInfo, false);
      // A null path blocks opening, while an empty path still allows it and leaves the file key as
      // it was.
      if (oldPath == null)
        return false;

			if (oldPath.Length > 0)
			{
				itemInfo.FileKey = GetOldFileKey(itemInfo, oldPath);
			}

			return true;
		}
	}
}
