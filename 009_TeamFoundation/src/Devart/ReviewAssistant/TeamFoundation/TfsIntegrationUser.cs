/*
 * Integration user that also records the projects it was found in; UserGroupsAndProjects joins
 * those names with commas, and that text is what ApplyFilter searches besides the full name.
 */
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.TeamFoundation
{
	public class TfsIntegrationUser : IntegrationUser
	{
		private string[] projectNames;

		public TfsIntegrationUser(string shortLogOn, string fullName, string mail, string externalServerUrl, string externalUserId) : base(shortLogOn, fullName, mail, externalServerUrl, externalUserId)
		{
		}

		public string[] ProjectNames
		{
			get
			{
				return projectNames;
			}
			set
			{
				projectNames = value;
			}
		}

		public override string UserGroupsAndProjects
		{
			get
			{
				return string.Join(",", ProjectNames);
			}
		}
	}
}
