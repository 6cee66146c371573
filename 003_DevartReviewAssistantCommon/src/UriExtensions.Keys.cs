namespace Devart.ReviewAssistant.Common
{
	public static partial class UriExtensions
	{
		// Query keys of a review link; GetParameters upper-cases the keys it reads, so these are upper case.
		private const string ProjectKey = "PROJECT";

		private const string ReviewIdKey = "REVIEWID";

		private const string CommentIdKey = "COMMENTID";
	}
}
