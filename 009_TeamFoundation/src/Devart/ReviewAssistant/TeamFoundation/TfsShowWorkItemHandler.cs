/*
 * Opens a TFS work item in the browser. It resolves the current collection through
 * ServiceProvider, asks that collection for its web access hyperlink service, and builds the
 * editor URL from the work item's id. It then starts that URL with Process.Start, which hands it
 * to the shell's default handler.
 */
using System;
using System.Diagnostics;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Common;
using Devart.ReviewAssistant.WorkItems;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.TeamFoundation
{
	/// <summary>
	/// Implementation of <see cref="Devart.ReviewAssistant.WorkItems.IShowWorkItemHandler"/>.
	/// </summary>
	public class TfsShowWorkItemHandler : IShowWorkItemHandler
	{
		private IServiceProvider serviceProvider;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public TfsShowWorkItemHandler()
		{
		}

		/// <summary>
		/// See <see cref="P:Devart.ReviewAssistant.WorkItems.IShowWorkItemHandler.ServiceProvider"/>.
		/// </summary>
		public IServiceProvider ServiceProvider
		{
			get
			{
				// The getter throws until the property has been assigned, so NavigateToWorkItem
				// needs it set first.
				if (serviceProvider == null)
					throw new InvalidOperationException(Strings.TfsRevisionProviderServiceProviderIsNotInitialized);

				return serviceProvider;
			}
			set
			{
				serviceProvider = value;
			}
		}

		/// <summary>
		/// See <see cref="P:Devart.ReviewAssistant.WorkItems.IShowWorkItemHandler.WorkItemUriScheme"/>.
		/// </summary>
		public string WorkItemUriScheme
		{
			get
			{
				// Work item links use this scheme.
				return @"workitem";
			}
		}

		/// <summary>
		/// See <see cref="M:Devart.ReviewAssistant.WorkItems.IShowWorkItemHandler.NavigateToWorkItem(Devart.ReviewAssistant.WorkItems.WorkItem)"/>.
		/// </summary>
		public void NavigateToWorkItem(WorkItem workItem)
		{
			if (workItem == null)
				throw new ArgumentNullException(Strings.WorkItemDetailsWorkItemIsNotInitialized);

			TswaClientHyperlinkService hyperlinkService = TeamFoundationContextHelper.GetCurrentTeamProjectCollection(ServiceProvider, true).GetService<TswaClientHyperlinkService>();
			// If the collection offers no hyperlink service, nothing is opened and no error is
			// raised.
			if (hyperlinkService != null)
			{
				Process.Start(hyperlinkService.GetWorkItemEditorUrl(workItem.Id).ToString());
			}
		}
	}
}
