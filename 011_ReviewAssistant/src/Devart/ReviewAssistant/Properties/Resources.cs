/*
 * Plain strings that VsDiffExecutor and VsDocumentUtils name by key (Resources.*); written from their
 * names and the arguments their callers format into them. (The callers name them Properties.Resources:
 * a class Devart.ReviewAssistant.Resources would clash with 002's namespace of that name.)
 */
namespace Devart.ReviewAssistant.Properties
{
  internal static class Resources
  {
    // {0}: title of the base file, {1}: title of the new file.
    public static string CodeComparisonWindowCaption { get { return "{0} vs. {1}"; } }

    public static string EmptyFileTitle { get { return "Empty file"; } }

    // {0}: names of the open files, {1}: "s" when more than one.
    public static string Msg_CloseOpenedFilesConfirmation { get { return "The file{1} {0} must be closed before the comparison. Close it now?"; } }
  }
}
