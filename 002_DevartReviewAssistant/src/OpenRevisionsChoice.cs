/*
 * Choices for opening revisions, including a standalone diff or cancel.
 */
namespace Devart.ReviewAssistant
{
	public enum OpenRevisionsChoice
	{
		Default,
		StandaloneDiff,
		WorkingCopy,
		Cancel
	}
}
