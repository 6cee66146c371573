/*
 * Empty view model with no members beyond its base class.
 */
namespace Devart.ReviewAssistant
{
	public class NoCommentsAddornmentViewModel : ViewModelBase
	{
		public NoCommentsAddornmentViewModel() { }
	}
}
