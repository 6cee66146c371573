namespace Devart.ReviewAssistant
{
    using System;
    
    /// <summary>
    /// Base class for projects importer.
    /// </summary>
    [CLSCompliant(true)]
    public abstract class ProjectImporter
    {
        /// <summary>
        /// Performs projects import.
        /// </summary>
        /// <returns><b>true</b> if projects were imported successfully; otherwise, <b>false</b>.</returns>
        public abstract bool ImportProjects();
    }
}
