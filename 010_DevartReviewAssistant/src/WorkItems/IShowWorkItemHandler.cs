namespace Devart.ReviewAssistant.WorkItems
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Provides an interface for navigating to a work item in the work item management application.
    /// </summary>
    public interface IShowWorkItemHandler
    {
        /// <summary>
        /// Gets or sets a service provider to obtain IDE services.
        /// </summary>
        IServiceProvider ServiceProvider { get; set; }

        /// <summary>
        /// Gets the URL scheme that this handler process.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1056:UriPropertiesShouldNotBeStrings", Justification = "It's not a URI.")]
        string WorkItemUriScheme { get; }

        /// <summary>
        /// Navigates to a work item.
        /// </summary>
        /// <param name="workItem">A work item to navigate to.</param>
        void NavigateToWorkItem(WorkItem workItem);
    }
}
