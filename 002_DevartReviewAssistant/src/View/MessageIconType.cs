/*
 * Kinds of icon a message shows, including three connection states.
 */
namespace Devart.ReviewAssistant.View
{
	public enum MessageIconType
	{
		Info,
		Warning,
		Error,
		Question,
		ConnectionError,
		ConnectionRestricted,
		ConnectionInformation
	}
}
