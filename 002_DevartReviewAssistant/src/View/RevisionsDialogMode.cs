/*
 * Modes a revisions dialog opens in: add, edit or view.
 */
namespace Devart.ReviewAssistant.View
{
	public enum RevisionsDialogMode
	{
		Add,
		Edit,
		View
	}
}
