namespace Devart.ReviewAssistant
{
    using System;
    using System.Reflection;

    /// <summary>
    /// Projects importer factory.
    /// </summary>
    public static class ProjectsImportFactory
    {
        private static Func<Type> converterType = null;
        private static Assembly visualStudioIntegrationAssembly = null;
        
        /// <summary>
        /// Creates new instance of the project importer.
        /// </summary>
        /// <returns>New instance of <see cref="ProjectImporter"/> or <b>null</b> if it is not abailable.</returns>
        public static ProjectImporter CreateImporter()
        {
            if (converterType == null)
            {
                converterType = () =>
                    {
                        if (visualStudioIntegrationAssembly == null)
                        {
                            visualStudioIntegrationAssembly = AppDomain.CurrentDomain.Load(Constants.VisualStudioIntegrationAssemblyName);
                        }

                        return visualStudioIntegrationAssembly.GetType(Constants.TfsExplorerType, true);
                    };
            }
            
            if (converterType == null)
            {
                return null;
            }

            return (ProjectImporter)Activator.CreateInstance(converterType());
        }
    }
}
