using System;

/// <summary>
/// GUIDs of the package.
/// </summary>
internal static class PackageGuids
{
    public static readonly Guid CommandSetGuid = new Guid( ResourceStringLoader.DecodeString( -128138645 ) );

    public static readonly Guid ToolWindowGuid = new Guid( ResourceStringLoader.DecodeString( -128138690 ) );
}
