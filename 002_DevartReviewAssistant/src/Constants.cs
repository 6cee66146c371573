/*
 * Names that ProjectsImportFactory uses to load the TFS project importer by reflection: the TFS
 * integration assembly (009, Devart.ReviewAssistant.VersionControl.Tfs) and its importer type as the
 * repository names it.
 */
namespace Devart.ReviewAssistant
{
    internal static class Constants
    {
        public const string VisualStudioIntegrationAssemblyName = "Devart.ReviewAssistant.VersionControl.Tfs";

        public const string TfsExplorerType = "Devart.ReviewAssistant.TeamFoundation.TfsProjectImporter";
    }
}
