/*
 * Ways to open a review file: compare two revisions, or open one.
 */
namespace Devart.ReviewAssistant
{
	public enum FileItemReviewOperation
	{
		Default,
		CompareStartWithEnd,
		CompareStartWithWorking,
		CompareEndWithWorking,
		OpenStartRevision,
		OpenEndRevision,
		OpenWorkingCopy
	}
}
