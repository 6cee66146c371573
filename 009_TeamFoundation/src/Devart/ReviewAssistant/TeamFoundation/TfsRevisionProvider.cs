/*
 * Gives review code the Visual Studio TFS context. It provides the active collection and team
 * project as repository info, the History window's selected changesets as revisions, and the team
 * project of the item open in that window. ServiceProvider must be assigned before any member that
 * resolves the current collection, or its getter throws. The History window is reached through
 * VersionControlExt, which is fetched once by reflection and cached in vcExt.
 */
using System;
using System.Globalization;
using System.Reflection;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.VisualStudio.TeamFoundation.VersionControl;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.VersionControl;
using Devart.ReviewAssistant.WorkItems;

namespace Devart.ReviewAssistant.TeamFoundation
{
	/// <summary>
	/// Implementation of <see cref="Devart.ReviewAssistant.VersionControl.ITfsRevisionProvider"/>.
	/// </summary>
	public class TfsRevisionProvider : ITfsRevisionProvider
	{
		// The root of the server's version control, which lies in no team project.
		private const string EmptyRootPath = "$/";

		private object syncLock = new object();
		private IServiceProvider serviceProvider;
		/// <summary>
		/// Stays null until GetVersionControlExt first finds an instance.
		/// </summary>
		private VersionControlExt vcExt;

		/// <summary>
		/// See <see cref="P:Devart.ReviewAssistant.VersionControl.ITfsRevisionProvider.ActiveRepositoryInfo"/>.
		/// </summary>
		public RepositoryInfo ActiveRepositoryInfo
		{
			// With no active team project, RemoteDirectory is null and only the collection host
			// identifies the repository.
			get
			{
				TeamProject activeProject = null;
				TfsTeamProjectCollection activeProjectCollection = TeamFoundationContextHelper
					.GetCurrentTeamProjectCollection(ServiceProvider, out activeProject, true);

				return new RepositoryInfo()
					{
						Host = activeProjectCollection.Uri.ToString(),
						Type = RepositoryType.TFS,
						RemoteDirectory = activeProject == null ? null : activeProject.ServerItem
					};
			}
		}

		/// <summary>
		/// See <see cref="P:Devart.ReviewAssistant.VersionControl.ITfsRevisionProvider.HistoryWindowHasSelectedChangesets"/>.
		/// </summary>
		public bool HistoryWindowHasSelectedChangesets
		{
			get
			{
				// Both calls share the cached instance, so reflection runs at most once when it
				// succeeds.
				return GetVersionControlExt() != null && GetVersionControlExt().History.ActiveWindow.SelectedChangesets.Length != 0;
			}
		}

		/// <summary>
		/// See <see cref="P:Devart.ReviewAssistant.VersionControl.ITfsRevisionProvider.TfsHistoryActiveServerPath"/>.
		/// </summary>
		public string TfsHistoryActiveServerPath
		{
			get
			{
				// The item path may be a local path or a "$/" server path; GetCurrentTeamProject
				// handles both kinds.
				if (GetVersionControlExt() != null && !string.IsNullOrEmpty(GetVersionControlExt().History.ActiveWindow.ItemPath))
				{
					TeamProject tfsProject = GetCurrentTeamProject(GetVersionControlExt().History.ActiveWindow.ItemPath);
					if (tfsProject != null)
						return tfsProject.ServerItem;
				}

				return null;
			}
		}

		/// <summary>
		/// See <see cref="P:Devart.ReviewAssistant.VersionControl.ITfsRevisionProvider.ServiceProvider"/>.
		/// </summary>
		public IServiceProvider ServiceProvider
		{
			get
			{
				if (serviceProvider == null)
					throw new InvalidOperationException(Strings.TfsRevisionProviderServiceProviderIsNotInitialized);
				return serviceProvider;
			}
			set
			{
				serviceProvider = value;
			}
		}

		private VersionControlExt GetVersionControlExt()
		{
			if (vcExt == null)
			{
				// Use reflection to get a private member that references the right VC package instance.
				PropertyInfo pinfo = typeof(VersionControlExt).GetProperty("Instance", BindingFlags.Static | BindingFlags.NonPublic);
				// If the property returns null, vcExt stays null and the lookup is tried again on
				// the next call.
				vcExt = (VersionControlExt)pinfo.GetValue(null, null);
			}

			return vcExt;
		}

		/// <summary>
		/// See <see cref="M:Devart.ReviewAssistant.VersionControl.ITfsRevisionProvider.GetRevisions(System.String)"/>.
		/// </summary>
		public VCRevision[] GetRevisions(string context)
		{
			if (string.IsNullOrEmpty(context))
				throw new ArgumentNullException(Strings.TfsRevisionProviderContextIsEmpty);

			try
			{
				// Only the selection keyword, matched ignoring case, produces revisions; any other
				// non-empty context gives an empty array.
				if (context.Equals(ReviewTextKeyWords.SelectionContext, StringComparison.OrdinalIgnoreCase))
					return GetCurrentSelectionRevisions();

				return new VCRevision[0];
			}
			catch (TeamFoundationServiceUnavailableException e)
			{
				// Both TFS failures are rethrown as VCException, with the original kept as the
				// inner exception, so callers catch one type.
				throw new VCException(e.Message, e);
			}
			catch (RepositoryNotFoundException e)
			{
				throw new VCException(e.Message, e);
			}
		}

		/// <summary>
		/// See <see cref="M:Devart.ReviewAssistant.VersionControl.ITfsRevisionProvider.GetSelectedWorkItemsCount(System.String)"/>.
		/// </summary>
		public int GetSelectedWorkItemsCount(string documentFullName)
		{
			return 0;
		}

		/// <summary>
		/// See <see cref="M:Devart.ReviewAssistant.VersionControl.ITfsRevisionProvider.GetWorkItemFromDocument(System.String)"/>.
		/// </summary>
		public WorkItem GetWorkItemFromDocument(string documentFullName)
		{
			return null;
		}

		private TeamProject GetCurrentTeamProject(string itemPath)
		{
			// The bare root "$/" lies in no team project.
			if (itemPath == EmptyRootPath)
				return null;

			// Any path not starting with "$/" is treated as local, for example
			// "C:\src\Alpha\a.cs". A path such as "$/Alpha/Main" is treated as a server path.
			bool localPath = !itemPath.StartsWith(@"$/");

			try
			{
				TfsTeamProjectCollection tfsConnection = TeamFoundationContextHelper.GetCurrentTeamProjectCollection(ServiceProvider, true);
				if (tfsConnection != null)
				{
					VersionControlServer versionControlServer = tfsConnection.GetService(typeof(VersionControlServer)) as VersionControlServer;
					if (versionControlServer != null)
					{
						if (localPath)
						{
							// A local path outside every mapped workspace gives no workspace, and
							// the method returns null.
							Workspace workspace = versionControlServer.TryGetWorkspace(itemPath);
							if (workspace != null)
								return workspace.GetTeamProjectForLocalPath(itemPath);
						}
						else
						{
							return versionControlServer.TryGetTeamProjectForServerPath(itemPath);
						}
					}
				}
			}
			catch (TeamFoundationServiceUnavailableException)
			{
			}

			return null;
		}

		private VCRevision[] GetCurrentSelectionRevisions()
		{
			VersionControlHistoryChangesetItem[] selectedChangesets = GetVersionControlExt().History.ActiveWindow.SelectedChangesets;
			if (selectedChangesets.Length != 0)
			{
				VCRevision[] revisions = new VCRevision[selectedChangesets.Length];
				// i fills the array from the start while j reads from the end, so the order is
				// reversed. Changesets listed as 30, 20, 10 become revisions 10, 20, 30.
				for (int i = 0, j = selectedChangesets.Length - 1; i < selectedChangesets.Length; i++, j--)
				{
					// With the invariant culture the id has no group separators, and the same text
					// serves as both the revision id and its name.
					string changesetId = selectedChangesets[j].ChangesetId.ToString(CultureInfo.InvariantCulture);
					revisions[i] = new VCRevision(changesetId, changesetId, selectedChangesets[j].Owner,
						selectedChangesets[j].CreationDate, selectedChangesets[j].Comment, null);
				}

				return revisions;
			}
			else
			{
				return new VCRevision[0];
			}
		}
	}
}
