/*
 * Builds lists of Team Foundation users for the integration, and handles project selection and
 * connection checks. GetAllUsers walks each selected project, GetProjectUsers finds the project's
 * groups, and GetProjectGroupUsers reads their members. All three fill one dictionary that maps a
 * descriptor identifier to the set of project names the identity was seen in. GetIntegrationUsers
 * turns the identities into TfsIntegrationUser objects carrying those names, resolves Windows
 * accounts against the computer's domain and removes duplicates, and ApplyFilter can then narrow
 * the result. Selection goes through a multi-project picker whose accept is cancelled while no
 * project is chosen.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.Server;

namespace Devart.ReviewAssistant.TeamFoundation
{
	public static class TfsIntegrationHelper
	{
		public static readonly string VersionControlServiceNotFound = TamperGuard.cf(-1763373763);

		public static IntegrationUser[] GetAllUsers(Microsoft.TeamFoundation.Client.TfsConnection tfsConnection, ProjectInfo[] projectsInformation)
		{
			List<Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity> list = new List<Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity>();
			// Shared across all projects, so an identity met again in a later project only gains
			// that project's name and is returned once. Example: user u in projects A and B is
			// mapped to {A, B} and appears once in the list.
			Dictionary<string, HashSet<string>> projectNameListByEntitySid = new Dictionary<string, HashSet<string>>();
			IIdentityManagementService identityManagementService = (IIdentityManagementService)tfsConnection.GetService(typeof(IIdentityManagementService));
			foreach (ProjectInfo projectInformation in projectsInformation)
			{
				list.AddRange(GetProjectUsers(identityManagementService, projectInformation, projectNameListByEntitySid));
			}
			return GetIntegrationUsers(list.ToArray(), projectNameListByEntitySid, tfsConnection.Uri.ToString());
		}

		public static IntegrationUser[] ApplyFilter(IntegrationUser[] integrationUsers, string filter)
		{
			// A null or empty filter returns the same array unchanged. Otherwise the match is a
			// case-insensitive substring search on the full name or the comma-joined project
			// names, and users that are not TfsIntegrationUser are dropped. Example: filter "ops"
			// keeps a user whose projects are "Web,DevOps".
			if (string.IsNullOrEmpty(filter))
			{
				return integrationUsers;
			}
			filter = filter.ToUpperInvariant();
			return integrationUsers.Where(delegate (IntegrationUser user)
			{
				bool result;
				if (!(user is TfsIntegrationUser tfsIntegrationUser))
				{
					result = false;
				}
				else
				{
					result = (tfsIntegrationUser.FullName.ToUpperInvariant().Contains(filter.ToUpperInvariant()) || tfsIntegrationUser.UserGroupsAndProjects.ToUpperInvariant().Contains(filter.ToUpperInvariant()));
				}
				return result;
			}).ToArray();
		}

		public static IntegrationUser[] GetIntegrationUsers(Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity[] userIdentities, Dictionary<string, HashSet<string>> projectNameListByEntitySid, string serverUrl)
		{
			List<IntegrationUser> list = new List<IntegrationUser>();
			// Windows identities waiting for domain lookup, keyed by descriptor identifier; the
			// keys are passed to FindUsersBySid as SIDs.
			Dictionary<string, IntegrationUser> dictionary = new Dictionary<string, IntegrationUser>();
			foreach (Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity teamFoundationIdentity in userIdentities)
			{
				string attribute = teamFoundationIdentity.GetAttribute("DN", string.Empty);
				string text = teamFoundationIdentity.TeamFoundationId.ToString();
				// Groups (containers) are skipped, as are identities whose DN attribute begins
				// with their own TeamFoundationId.
				if (!teamFoundationIdentity.IsContainer && !attribute.StartsWith(text, StringComparison.InvariantCultureIgnoreCase))
				{
					string str = teamFoundationIdentity.GetAttribute("Account", string.Empty) ?? string.Empty;
					string attribute2 = teamFoundationIdentity.GetAttribute("Mail", string.Empty);
					TfsIntegrationUser tfsIntegrationUser = new TfsIntegrationUser(str, teamFoundationIdentity.DisplayName, attribute2, serverUrl, text);
					HashSet<string> values;
					// ProjectNames stays null when the identity has no entry in the map or no map
					// is given.
					if (projectNameListByEntitySid != null && projectNameListByEntitySid.TryGetValue(teamFoundationIdentity.Descriptor.Identifier, out values))
					{
						tfsIntegrationUser.ProjectNames = values.ToArray();
					}
					// Windows accounts whose account name does not start with vstfs are held back
					// for domain lookup; every other user goes straight to the result.
					if (teamFoundationIdentity.Descriptor.IdentityType == "System.Security.Principal.WindowsIdentity" && !str.StartsWith("vstfs", System.StringComparison.OrdinalIgnoreCase))
					{
						dictionary[teamFoundationIdentity.Descriptor.Identifier] = tfsIntegrationUser;
					}
					else
					{
						list.Add(tfsIntegrationUser);
					}
				}
			}
			// Held-back users are added only when the domain search finds their SID, and they then
			// take the domain Guid and mail. With no computer domain, or with no match, they are
			// left out entirely.
			if (DomainUtils.HasComputerDomain && 0 < dictionary.Count)
			{
				Dictionary<string, DomainUser> dictionary2 = DomainUtils.FindUsersBySid(dictionary.Keys.ToList<string>(), Storage.Instance.GetAvailableDomains().ToArray<string>());

				foreach (KeyValuePair<string, IntegrationUser> pair in dictionary)
				{
					IntegrationUser integrationUser = pair.Value;
					DomainUser domainUser = null;
					if (dictionary2.TryGetValue(pair.Key, out domainUser))
					{
						integrationUser.Guid = domainUser.Guid;
						integrationUser.Mail = domainUser.Mail;
						list.Add(integrationUser);
					}
				}
			}
			return TfsIntegrationHelper.DuplicateUsers(list.ToArray());
		}

		public static bool CheckSelectedProjects(TeamProjectPicker projectPicker)
		{
			bool result;
			// A null picker or selection refuses quietly; an empty selection shows a message
			// first.
			if (projectPicker == null || projectPicker.SelectedProjects == null)
			{
				result = false;
			}
			else if (projectPicker.SelectedProjects.Length == 0)
			{
				MessageWindow.Show("You should select at least one project", MessageIconType.Info);
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}

		public static TfsProjectSettings SelectProjects()
		{
			return SelectProjects(null, null);
		}

		public static TfsProjectSettings SelectProjects(string windowTitle, string acceptButtonText)
		{
			// Returns null unless the dialog is confirmed; the accept handler keeps the dialog
			// open until at least one project is chosen.
			using (TeamProjectPicker teamProjectPicker = new TeamProjectPicker(TeamProjectPickerMode.MultiProject, false))
			{
				if (teamProjectPicker == null)
				{
					return null;
				}
				if (!string.IsNullOrEmpty(windowTitle))
				{
					teamProjectPicker.Text = windowTitle;
				}
				if (!string.IsNullOrEmpty(acceptButtonText))
				{
					teamProjectPicker.AcceptButtonText = acceptButtonText;
				}
				teamProjectPicker.AcceptButtonClick += TeamProjectPicker_AcceptButtonClick;
				if (System.Windows.Forms.DialogResult.OK == teamProjectPicker.ShowDialog())
				{
					return new TfsProjectSettings(teamProjectPicker.SelectedProjects, teamProjectPicker.SelectedTeamProjectCollection);
				}

				teamProjectPicker.AcceptButtonClick -= TeamProjectPicker_AcceptButtonClick;
			}
			return null;
		}

		public static bool CheckConnection(Microsoft.TeamFoundation.Client.TfsConnection tfsConnection)
		{
			try
			{
				// A null connection reports false without contacting the server; exceptions other
				// than TeamFoundationServerException pass through unwrapped.
				if (tfsConnection != null)
				{
					tfsConnection.Authenticate();
					return true;
				}
			}
			catch (TeamFoundationServerException exception)
			{
				throw new IntegrationException(exception.Message);
			}
			return false;
		}

		public static IEnumerable<Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity> GetProjectUsers(IIdentityManagementService managementService, ProjectInfo project, Dictionary<string, HashSet<string>> projectNameListByEntitySid)
		{
			List<Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity> projectUsers = new List<Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity>();
			// First looks for a single identity by an account name built from the project name,
			// with expanded membership; if one is found, its members alone define the project's
			// users.
			Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity teamProjectIdentity = managementService.ReadIdentity(IdentitySearchFactor.AccountName, string.Format(CultureInfo.InvariantCulture, TamperGuard.cf(-1763373593), project.Name), MembershipQuery.Expanded, ReadIdentityOptions.None);
			if (teamProjectIdentity != null)
			{
				return GetProjectGroupUsers(managementService, project.Name, teamProjectIdentity, projectNameListByEntitySid);
			}

			// Otherwise every application group of the project URI is re-read with expanded
			// membership and the users of each are collected; the shared map keeps a user who is
			// in several groups from being returned twice.
			Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity[] applicationGroups = managementService.ListApplicationGroups(project.Uri, ReadIdentityOptions.None);
			if (applicationGroups != null && applicationGroups.Length != 0)
			{
				Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity[] readIdentities = managementService.ReadIdentities(Array.ConvertAll<Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity, Guid>(applicationGroups, (Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity x) => x.TeamFoundationId), MembershipQuery.Expanded);
				if (readIdentities != null && readIdentities.Length != 0)
				{
					foreach (Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity groupIdentity in readIdentities)
					{
						projectUsers.AddRange(GetProjectGroupUsers(managementService, project.Name, groupIdentity, projectNameListByEntitySid));
					}
				}
			}
			return projectUsers;
		}

		// The server folder of an imported team project (written from its caller, the project import).
		public static string GetImportedProjectServerItem(Microsoft.TeamFoundation.Client.TfsConnection tfsConnection, ProjectInfo project)
		{
			Microsoft.TeamFoundation.VersionControl.Client.TeamProject teamProject = tfsConnection.GetService<Microsoft.TeamFoundation.VersionControl.Client.VersionControlServer>().TryGetTeamProject(project.Name);
			// When the server knows no such team project, the path is formed as "$/" plus the
			// project name.
			return teamProject != null ? teamProject.ServerItem : "$/" + project.Name;
		}

		// The same user: by the domain Guid, or, for a user without one, by the TFS id.
		internal static bool IsSameUser(IntegrationUser user, IntegrationUser other)
		{
			// Example: two users with the same non-null Guid match even when their ExternalUserId
			// differs; two users with null Guid match only when ExternalUserId is equal; a null
			// and a non-null Guid never match.
			return user.Guid == other.Guid && (user.Guid.HasValue || user.ExternalUserId == other.ExternalUserId);
		}

		/// <summary>
		/// Keeps the first user of each IsSameUser group after sorting by Guid descending. Null
		/// Guids sort last, so users with a domain Guid come first in the result.
		/// </summary>
		private static IntegrationUser[] DuplicateUsers(IntegrationUser[] integrationUsers)
		{
			List<IntegrationUser> uniqueUsers = new List<IntegrationUser>();
			foreach (IntegrationUser integrationUser in integrationUsers.OrderByDescending((IntegrationUser user) => user.Guid))
			{
				if (!uniqueUsers.Any((IntegrationUser user) => IsSameUser(user, integrationUser)))
				{
					uniqueUsers.Add(integrationUser);
				}
			}
			return uniqueUsers.ToArray();
		}

		private static void TeamProjectPicker_AcceptButtonClick(object sender, CancelEventArgs e)
		{
			// Cancelling the accept keeps the picker open whenever CheckSelectedProjects fails.
			e.Cancel = !CheckSelectedProjects(sender as TeamProjectPicker);
		}

		private static List<Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity> GetProjectGroupUsers(IIdentityManagementService managementService, string teamProjectName, Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity groupIdentity, Dictionary<string, HashSet<string>> projectNameListByEntitySid)
		{
			List<Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity> list = new List<Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity>();
			// A group with no members contributes nothing and adds nothing to the map.
			if (groupIdentity.Members == null || groupIdentity.Members.Length == 0)
			{
				return list;
			}
			List<IdentityDescriptor> list2 = new List<IdentityDescriptor>();
			foreach (IdentityDescriptor identityDescriptor in groupIdentity.Members)
			{
				HashSet<string> hashSet;
				// Descriptors already in the map only gain this project's name and are not read
				// again.
				if (projectNameListByEntitySid.TryGetValue(identityDescriptor.Identifier, out hashSet))
				{
					hashSet.Add(teamProjectName);
				}
				else
				{
					list2.Add(identityDescriptor);
				}
			}
			if (list2.Count<IdentityDescriptor>() == 0)
			{
				return list;
			}
			// Unseen descriptors are read in one batch request; null entries in the reply are
			// skipped.
			Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity[] array = managementService.ReadIdentities(list2.ToArray(), MembershipQuery.Direct, ReadIdentityOptions.IncludeReadFromSource);
			for (int i = 0; i < array.Length; i++)
			{
				Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity teamFoundationIdentity = array[i];
				if (teamFoundationIdentity != null)
				{
					// Containers are recorded in the map too, but only non-container identities
					// are returned.
					if (!teamFoundationIdentity.IsContainer)
					{
						list.Add(teamFoundationIdentity);
					}
					// A new one-element set replaces any existing entry for this identifier.
					projectNameListByEntitySid[teamFoundationIdentity.Descriptor.Identifier] = new HashSet<string>
					{
						teamProjectName
					};
				}
			}
			return list;
		}
	}
}
