namespace Devart.ReviewAssistant.Common
{
	public enum ReadState
	{
		IsRead,
		IsUnread,
		IsImplicitlyRead,
		// No read state is known for the item (nothing stored for it yet).
		NotLoaded = 3,
	}
}
