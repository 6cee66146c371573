/*
 * Messages of the version control connections, under the four class names the connections use:
 * Strings (Mercurial), RAResources (Git), Resources (Subversion) and Res (Perforce). The .resx
 * files behind them are not in the repository; the texts are written from the names. Messages
 * with {0} are format strings.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    /// <summary>
    /// Messages of the Mercurial connection.
    /// </summary>
    internal static class Strings
    {
        /// <summary>
        /// {0} is the root of the repository the client reports.
        /// </summary>
        internal static string ClientIsBoundToRepositoryMsg
        {
            get { return "The working directory belongs to the repository \"{0}\". Set the working directory to the repository root."; }
        }

        internal static string FailedToReadCommandOutputMsg
        {
            get { return "Failed to read the command output."; }
        }
    }

    /// <summary>
    /// Messages of the Git connection.
    /// </summary>
    internal static class RAResources
    {
        /// <summary>
        /// {0} is the path the client reports for the working directory.
        /// </summary>
        internal static string VCWrongWorkingDirectoryMessage
        {
            get { return "Wrong working directory: the client reports \"{0}\". Set the working directory to the repository root."; }
        }

        internal static string VCInvalidRevisionDataMessage
        {
            get { return "Invalid revision data."; }
        }
    }

    /// <summary>
    /// Messages of the Subversion connection.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// {0} is the client executable.
        /// </summary>
        internal static string ClientOutputCannotOpenUrl
        {
            get { return "The output of {0} shows that the URL cannot be opened."; }
        }

        internal static string ErrorParsingClientOutput
        {
            get { return "Error parsing the client output."; }
        }
    }

    /// <summary>
    /// Messages of the Perforce connection.
    /// </summary>
    internal static class Res
    {
        /// <summary>
        /// {0} is the working directory.
        /// </summary>
        internal static string RevisionGettingFailed
        {
            get { return "Failed to get the revision: no client workspace of the user holds \"{0}\"."; }
        }

        internal static string RevisionListIsEmptyError
        {
            get { return "The revision list is empty."; }
        }

        internal static string RevisionMustBeInt
        {
            get { return "A revision must be an integer."; }
        }
    }
}
