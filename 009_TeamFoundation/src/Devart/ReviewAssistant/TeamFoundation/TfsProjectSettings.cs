using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.Server;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Devart.ReviewAssistant.TeamFoundation
{
	/// <summary>
	/// Contains projects and team project collection.
	/// </summary>
	public class TfsProjectSettings
	{
		private ProjectInfo[] selectedProjects;
		private TfsTeamProjectCollection teamProjectCollection;

		/// <summary>
		/// Initializes a new instance of the class.
		/// </summary>
		public TfsProjectSettings(ProjectInfo[] selectedProjects, TfsTeamProjectCollection teamProjectCollection)
		{
			SetSelectedProjects(selectedProjects);
			SetTeamProjectCollection(teamProjectCollection);
		}

		/// <summary>
		/// Info about selected TFS projects.
		/// </summary>
		public ProjectInfo[] SelectedProjects { get { return selectedProjects; } }

		private void SetSelectedProjects(ProjectInfo[] selectedProjects)
		{
			this.selectedProjects = selectedProjects;
		}

		/// <summary>
		/// Target TFS collection.
		/// </summary>
		public TfsTeamProjectCollection TeamProjectCollection { get { return teamProjectCollection; } }

		private void SetTeamProjectCollection(TfsTeamProjectCollection teamProjectCollection)
		{
			this.teamProjectCollection = teamProjectCollection;
		}
	}
}
