/*
 * Accepts an item only when the base class check passes, and then sets comparison to always be
 * used for it.
 */
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant
{
	sealed class AlwaysComparedFileOpenAction : OpenFileWithBaseKeyAction
	{
		protected override bool CanOpen(RevisionRangeOperationInfo fileItemInfo)
		{
			if (base.CanOpen(fileItemInfo))
			{
				fileItemInfo.ComparisonUsage = ComparisonUsage.Always;
				return true;
			}
			return false;
		}
	}
}
