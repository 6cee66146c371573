/*
 * Stand-in for the hidden-string decoder that ReviewAssistantServerConfig.g.cs calls (Resources2,
 * App, ProductCatalog). It decodes nothing: DecodeString returns the key as written, so the resource
 * base name and caption key, the StartupUri, the LocalDB product table, the registry key and value
 * names, the setup program's name and arguments and the service name are all these keys.
 */
using System.Globalization;

internal static class StringDecoder {

    public static string DecodeString(int n) {
        return n.ToString(CultureInfo.InvariantCulture);
    }
}
