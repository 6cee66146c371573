// Stand-in that returns keys: the class that resolves the extension's hidden strings is not in the
// repository. GetString decodes nothing and returns the key as written, so its callers show or use
// the number (a message, a title, a property name) instead of the text.
using System.Globalization;

internal static class StringResolver
{
    public static string GetString(int key)
    {
        return key.ToString(CultureInfo.InvariantCulture);
    }
}
