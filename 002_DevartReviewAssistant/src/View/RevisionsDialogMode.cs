/*
 * Modes a revisions dialog opens in: add, edit or view.
 */
namespace Devart.ReviewAssistant.View
{
	public enum RevisionsDialogMode
	{
		Add,
		Edit,
		View,

		// The name ChooseRevisionsDialog uses for Add (choosing the revisions of a new review).
		Get = Add
	}
}
