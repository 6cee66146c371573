/*
 * Keeps one navigation handler per work item URI scheme and sends each work item to the handler
 * that matches the scheme of its Uri. Handlers must be registered before NavigateToWorkItem is
 * called. Each handler receives the service provider that is set on this class at the time it is
 * registered.
 */
namespace Devart.ReviewAssistant.WorkItems
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Diagnostics.CodeAnalysis;
    using Devart.ReviewAssistant.Common;

    /// <summary>
    /// Provides methods to navigate to a work item.
    /// </summary>
    public static class WorkItemService
    {
        /// <summary>
        /// Created by the first registration. Keys are schemes in upper case, so "Http" and "HTTP"
        /// share one entry.
        /// </summary>
        private static Dictionary<string, IShowWorkItemHandler> workItemHandlers;

        private static IServiceProvider site;

        /// <summary>
        /// Gets or sets a service provider to obtain IDE services.
        /// </summary>
        public static IServiceProvider ServiceProvider
        {
            get
            {
                return site;
            }

            set
            {
                site = value;
            }
        }

        /// <summary>
        /// Navigates to the specified work item.
        /// </summary>
        /// <param name="workItem">A work item to navigate to.</param>
        public static void NavigateToWorkItem(WorkItem workItem)
        {
            if (workItem == null)
            {
                throw new ArgumentNullException("workItem");
            }

            if (workItemHandlers == null)
            {
                throw new InvalidOperationException("No work item URL scheme registered.");
            }

            // A work item with a null Uri throws NullReferenceException here, and a scheme with no
            // registered handler makes the dictionary throw KeyNotFoundException.
            workItemHandlers[workItem.Uri.Scheme.ToUpperInvariant()].NavigateToWorkItem(workItem);
        }

        /// <summary>
        /// Registers a URL scheme to call the specified processing handler when navigating to a work item.
        /// </summary>
        /// <param name="handler">The handler to associate with the specified URL scheme.</param>
        public static void RegisterShowWorkItemHandler(IShowWorkItemHandler handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            if (workItemHandlers == null)
            {
                workItemHandlers = new Dictionary<string, IShowWorkItemHandler>();
            }

            string workItemSchemeKey = handler.WorkItemUriScheme.ToUpperInvariant();
            // The provider is copied into the handler now, so setting ServiceProvider later does
            // not update handlers that are already registered.
            handler.ServiceProvider = ServiceProvider;
            // Registering a second handler for the same scheme replaces the first instead of
            // throwing.
            workItemHandlers[workItemSchemeKey] = handler;
        }
    }
}
