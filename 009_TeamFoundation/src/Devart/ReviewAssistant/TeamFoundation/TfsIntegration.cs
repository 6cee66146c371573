/*
 * Connects the review tool's user and location lookups to a Team Foundation project collection and
 * the projects chosen in it. A constructor either shows the project picker or takes the collection
 * and projects directly, and stores them for later calls; when the picker is cancelled every field
 * stays null. Locations are the default location, whose empty id stands for all selected projects,
 * plus one location per team. GetUsersInternal reads the location's id to choose between all
 * project users and one team's members. Server calls authenticate first, and
 * TeamFoundationServerException is rethrown as IntegrationException with the same message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Devart.ReviewAssistant.Common;
using Microsoft.TeamFoundation;
using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Framework.Common;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Devart.ReviewAssistant.TeamFoundation
{
	public class TfsIntegration : Integration
	{
		/// <summary>
		/// Location with an empty id, which GetUsersInternal treats as all users of every selected
		/// project.
		/// </summary>
		private TfsIntegrationLocation defaultIntegrationLocation;

		private TfsTeamProjectCollection teamProjectCollection;

		private ProjectInfo[] projectsInformation;

		/// <summary>
		/// If the picker is cancelled, SelectProjects returns null and the other constructor leaves
		/// all three fields null, so the default location and the location list both come back
		/// null.
		/// </summary>
		public TfsIntegration() : this(TfsIntegrationHelper.SelectProjects())
		{
		}

		public TfsIntegration(TfsProjectSettings projectSettings)
		{
			if (projectSettings != null)
			{
				teamProjectCollection = projectSettings.TeamProjectCollection;
				projectsInformation = projectSettings.SelectedProjects;
				defaultIntegrationLocation = new TfsIntegrationLocation(null, Guid.Empty, TamperGuard.cf(-1763373869));
			}
		}

		public TfsIntegration(TfsTeamProjectCollection teamProjectCollection, ProjectInfo[] selectedProjectInfos)
		{
			this.teamProjectCollection = teamProjectCollection;
			projectsInformation = selectedProjectInfos;
			defaultIntegrationLocation = new TfsIntegrationLocation(null, Guid.Empty, TamperGuard.cf(-1763373869));
		}

		protected override IntegrationUser[] GetUsersInternal(IntegrationLocation location, string filter)
		{
			try
			{
				if (!(location is TfsIntegrationLocation tfsIntegrationLocation))
				{
					return null;
				}
				teamProjectCollection.Authenticate();
				// An empty id, as carried by the default location, selects no single team: users
				// are gathered from all selected projects.
				if (tfsIntegrationLocation.Id == Guid.Empty)
				{
					return TfsIntegrationHelper.ApplyFilter(TfsIntegrationHelper.GetAllUsers(teamProjectCollection, projectsInformation), filter);
				}

				TeamFoundationTeam foundationTeam = teamProjectCollection.GetService<TfsTeamService>().ReadTeam(tfsIntegrationLocation.Id, null);
				if (foundationTeam == null)
				{
					return Array.Empty<IntegrationUser>();
				}

				return TfsIntegrationHelper.ApplyFilter(GetProjectTeamUsers(foundationTeam), filter);
			}
			catch (TeamFoundationServerException exception)
			{
				throw new IntegrationException(exception.Message);
			}
		}

		protected override IntegrationLocation GetDefaultLocationInternal()
		{
			return defaultIntegrationLocation;
		}

		protected override IntegrationLocation[] GetLocationsInternal()
		{
			IntegrationLocation[] result;
			try
			{
				if (teamProjectCollection == null)
				{
					result = null;
				}
				else
				{
					teamProjectCollection.Authenticate();
					// When the team probe fails with the service-unavailable exception, a single
					// new default-named location is offered, without per-team entries.
					if (IsAzureDevOpsServiceConnection())
					{
						result = new IntegrationLocation[] { new TfsIntegrationLocation(null, Guid.Empty, TamperGuard.cf(-1763373869)) };
					}
					else
					{
						List<IntegrationLocation> list = new List<IntegrationLocation>();
						TfsTeamService service = teamProjectCollection.GetService<TfsTeamService>();
						// The default location comes first, then one entry per team of each
						// selected project, identified by the team identity's TeamFoundationId so
						// that ReadTeam can find it later.
						list.Add(defaultIntegrationLocation);
						foreach (ProjectInfo projectInfo in projectsInformation)
						{
							foreach (TeamFoundationTeam teamFoundationTeam in service.QueryTeams(projectInfo.Uri))
							{
								list.Add(new TfsIntegrationLocation(null, teamFoundationTeam.Identity.TeamFoundationId, teamFoundationTeam.Name));
							}
						}
						result = list.ToArray();
					}
				}
			}
			catch (TeamFoundationServerException exception)
			{
				throw new IntegrationException(exception.Message);
			}
			return result;
		}

		protected override bool CheckConnectionInternal()
		{
			return TfsIntegrationHelper.CheckConnection(teamProjectCollection);
		}

		private IntegrationUser[] GetProjectTeamUsers(TeamFoundationTeam projectTeam)
		{
			Microsoft.TeamFoundation.Framework.Client.TeamFoundationIdentity[] members = projectTeam.GetMembers(teamProjectCollection, MembershipQuery.Expanded);
			if (members == null || members.Count() == 0)
			{
				return Array.Empty<IntegrationUser>();
			}

			HashSet<string> projectNames = new HashSet<string> { GetTeamProjectName(projectTeam) };
			// Every member maps to the same one-element set, so all get the team's project name as
			// ProjectNames.
			Dictionary<string, HashSet<string>> teamProjectByEntitySid = members.ToDictionary(member => member.Descriptor.Identifier, member => projectNames);
			return TfsIntegrationHelper.GetIntegrationUsers(members.ToArray(), teamProjectByEntitySid, teamProjectCollection.Uri.ToString());
		}

		private string GetTeamProjectName(TeamFoundationTeam projectTeam)
		{
			VersionControlServer service = teamProjectCollection.GetService<VersionControlServer>();
			if (service != null)
			{
				foreach (TeamProject teamProject in service.GetAllTeamProjects(false))
				{
					if (teamProject.ArtifactUri.ToString() == projectTeam.Project)
					{
						return teamProject.Name;
					}
				}
			}
			// No version control service, or no project whose artifact URI matches the team's
			// project, gives an empty name.
			return string.Empty;
		}

		private bool IsAzureDevOpsServiceConnection()
		{
			try
			{
				// Only the exception type is checked; a query that returns means team queries are
				// supported.
				teamProjectCollection.GetService<TfsTeamService>().QueryTeams(string.Empty);
				return false;
			}
			catch (TeamFoundationServiceUnavailableException)
			{
				return true;
			}
		}
	}
}
