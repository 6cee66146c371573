/*
 * Parts of a review a view can target, or none.
 */
namespace Devart.ReviewAssistant
{
	public enum ReviewViewEntityType
	{
		None,
		Review,
		Participants,
		Repository,
		WorkItems,
		Comment
	}
}
