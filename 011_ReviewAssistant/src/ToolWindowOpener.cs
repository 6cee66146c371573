/*
 * Creates the board and options tool windows through a package stored by SetPackage, which must
 * run first. Each window is requested as instance 0 with creation forced. Its flag is set only
 * after the request succeeds, so later calls skip that window. A failure is only traced, and the
 * window is tried again on the next call.
 */
using System;
using System.Diagnostics;
using Devart.ReviewAssistant;

internal static class ToolWindowOpener
{
    /// <summary>
    /// Shared by all calls; while it is null, each request throws inside its try block and is only
    /// traced.
    /// </summary>
    private static ReviewAssistantPackage package;
    private static bool boardWindowCreated;
    private static bool optionsWindowCreated;

    public static void SetPackage ( ReviewAssistantPackage reviewAssistantPackage )
    {
        package = reviewAssistantPackage;
    }

    public static void OpenToolWindows()
    {
        if ( !boardWindowCreated )
        {
            try
            {
                package.FindToolWindow ( typeof ( BoardToolWindow ), 0, true );
                boardWindowCreated = true;
            }
            catch ( Exception ex )
            {
                Trace.WriteLine ( "Failed to create board tool window: " + ex );
            }
        }
        if ( !optionsWindowCreated )
        {
            try
            {
                package.FindToolWindow ( typeof ( OptionsToolWindow ), 0, true );
                optionsWindowCreated = true;
            }
            catch ( Exception ex )
            {
                Trace.WriteLine ( "Failed to create options tool window: " + ex );
            }
        }
    }
}
