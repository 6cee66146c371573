/*
 * Temporary file layouts: one file, or one or two compared.
 */
namespace Devart.ReviewAssistant
{
    public enum TempFileAssociation
    {
        OneFile,
        OneFileInCompare,
        TwoFilesInCompare
    }
}
