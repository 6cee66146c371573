namespace Devart.ReviewAssistant.Common
{
	internal static class Consts
	{
		// The argument that asks the handler to bring the client forward instead of opening a link.
		public const string ActivateUriCommand = "activate";
	}
}
