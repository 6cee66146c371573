namespace Devart.ReviewAssistant.VersionControl
{
    using System;
    using Devart.ReviewAssistant.Models;
    using Devart.ReviewAssistant.WorkItems;

    /// <summary>
    /// Provides access to Team Foundation Server revision history data.
    /// </summary>
    public interface ITfsRevisionProvider
    {
        /// <summary>
        /// Gets the repository information.
        /// </summary>
        RepositoryInfo ActiveRepositoryInfo { get; }

        /// <summary>
        /// Gets value indicating whether the selection in the history window is not empty.
        /// </summary>
        bool HistoryWindowHasSelectedChangesets { get; }

        /// <summary>
        /// Gets a server path for the currently active repository.
        /// </summary>
        string TfsHistoryActiveServerPath { get; }

        /// <summary>
        /// Gets or sets the service provider.
        /// </summary>
        IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Gets changesets info from the specified <paramref name="context"/>.
        /// </summary>
        /// <param name="context">Specifies where to look for changesets info.</param>
        /// <returns>Changesets associated with the specified <paramref name="context"/>.</returns>
        VCRevision[] GetRevisions(string context);

        /// <summary>
        /// Returns the number of the work items selected in the work item window.
        /// </summary>
        /// <param name="documentFullName">Name of the document that will be updated with the work items.</param>
        /// <returns>The number of the work items selected.</returns>
        int GetSelectedWorkItemsCount(string documentFullName);

        /// <summary>
        /// Gets the current work item selected in the Work Item Window.
        /// </summary>
        /// <param name="documentFullName">Name of the document to check for work item association.</param>
        /// <returns>The current work item selected or null if no work item is selected.</returns>
        WorkItem GetWorkItemFromDocument(string documentFullName);
    }
}
