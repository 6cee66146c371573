namespace Devart.ReviewAssistant.Common
{
	public enum ReadState
	{
		IsRead,
		IsUnread,
		IsImplicitlyRead,
	}
}
