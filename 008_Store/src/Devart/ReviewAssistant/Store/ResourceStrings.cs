// Stand-in: the class that decodes the store's hidden strings is not in the repository.
// It decodes nothing and returns the key as written, so its callers get the key instead of the text.
using System.Globalization;

namespace Devart.ReviewAssistant.Store
{
	internal static class ResourceStrings
	{
		public static string GetString(int key)
		{
			return key.ToString(CultureInfo.InvariantCulture);
		}
	}
}
