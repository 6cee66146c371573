/*
 * Two small constants only the version control connections use. StaticInfo.OneEightySixAssemblySuffix
 * is appended to the name of the TFS connection assembly that VCConnectionFactory loads; that
 * assembly (009) is built as Devart.ReviewAssistant.VersionControl.Tfs, so the suffix is empty.
 * FileItemHelper.ParentDirectory starts a relative path that leaves the repository directory.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    /// <summary>
    /// Build-time facts of the product.
    /// </summary>
    internal static class StaticInfo
    {
        /// <summary>
        /// The suffix of the TFS connection assembly name.
        /// </summary>
        internal const string OneEightySixAssemblySuffix = "";
    }

    /// <summary>
    /// Relative path parts of file items.
    /// </summary>
    internal static class FileItemHelper
    {
        /// <summary>
        /// The start of a relative path that points above its base directory.
        /// </summary>
        internal const string ParentDirectory = @"..\";
    }
}
