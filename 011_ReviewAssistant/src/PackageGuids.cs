using System;

/// <summary>
/// GUIDs of the package.
/// </summary>
internal static class PackageGuids
{
    // PLACEHOLDER GUID: the command set's GUID is hidden (ResourceStringLoader.DecodeString( -128138645 )) and
    // cannot be recovered; this new GUID stands in for it and must match guidReviewAssistantCmdSet in
    // ReviewAssistant.vsct. (The hidden key read as a GUID would throw when this class is first used.)
    public static readonly Guid CommandSetGuid = new Guid( "0e37647f-b825-4f45-ba16-1501b50d647c" );

    // PLACEHOLDER GUID: hidden as well (ResourceStringLoader.DecodeString( -128138690 )); nothing reads it.
    public static readonly Guid ToolWindowGuid = new Guid( "e2064475-6820-45df-b707-d4fc8151d6cd" );
}
