/*
 * Stand-in that returns keys: the package's own strings are hidden behind DecodeString(n) and no plain
 * copy of them exists, so this returns the key as written (n in invariant culture) and decodes nothing.
 * Every caller in this assembly shows or uses that key instead of the text (see the README).
 */
using System.Globalization;

internal static class ResourceStringLoader
{
    public static string DecodeString( int n )
    {
        return n.ToString( CultureInfo.InvariantCulture );
    }
}
