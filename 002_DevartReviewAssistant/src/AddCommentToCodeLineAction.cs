/*
 * Declares an abstract subtype of AddCommentActionBase that adds no members of its own.
 */
namespace Devart.ReviewAssistant
{
	public abstract class AddCommentToCodeLineAction : AddCommentActionBase
	{
		protected AddCommentToCodeLineAction()
		{
		}
	}
}
