namespace Devart.ReviewAssistant.Store
{
	/// <summary>
	/// Element names of the options file.
	/// </summary>
	internal static class ReviewAssistantOptionsNames
	{
		/// <summary>
		/// The root element that holds the option models.
		/// </summary>
		public const string Root = "ReviewAssistantOptions";
	}
}
