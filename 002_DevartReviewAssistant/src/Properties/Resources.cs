/*
 * Plain strings that View/ChooseRevisionsDialog names by key (Properties.Resources.*); written from
 * their names.
 */
namespace Devart.ReviewAssistant.Properties
{
    internal static class Resources
    {
        public static string Shelveset { get { return "Shelveset"; } }

        public static string ChooseRevisionsDialogCannotLoad { get { return "The revisions dialog cannot be loaded: no repository is given."; } }
    }
}
