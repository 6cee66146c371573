using System;
using System.DirectoryServices;
using System.Globalization;
using System.Text;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// Represents a user in a domain.
	/// </summary>
	public class DomainUser : IntegrationUser
	{

		#region Fields
		private string m_logOn;
		private string m_groups;
		private bool m_isEnabled;
		#endregion Fields

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DomainUser"/> class.
		/// </summary>
		/// <param name="shortLogOn">The short log-on name of the user.</param>
		/// <param name="displayName">The display name of the user.</param>
		/// <param name="mail">The mail of the user.</param>
		/// <param name="groups">A comma separated list of groups the user belongs to.</param>
		/// <param name="isEnabled">If set to <c>true</c> the user account is enabled.</param>
		public DomainUser(string shortLogOn, string displayName, string mail, string groups, bool isEnabled)
			: base(shortLogOn, displayName, mail, null, null)
		{
			SetGroups(groups);
			SetIsEnabled(isEnabled);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DomainUser"/> class.
		/// </summary>
		/// <param name="searchResult">The domain user search result.</param>
		public DomainUser(SearchResult searchResult)
		{
			if (searchResult == null)
				throw new ArgumentNullException("searchResult");

			byte[] guidBytes = DomainUtils.GetProperty<byte[]>(searchResult, "objectGUID");
			if (guidBytes != null)
				Guid = new Guid(guidBytes);

			SetLogOn(DomainUtils.GetProperty<string>(searchResult, "mail"));       // Emails can sometimes be used as a user names.
			ShortLogOn = DomainUtils.GetProperty<string>(searchResult, "sAMAccountName");
			if (LogOn == null)
				SetLogOn(ShortLogOn);
			if (ShortLogOn == null && LogOn != null)
			{
				// Try to extract account name from email (if an email is used as a user name).
				int atIndex = LogOn.IndexOf('@');
				if (atIndex > 0)
					ShortLogOn = LogOn.Substring(0, atIndex);
				else
					ShortLogOn = LogOn;
			}

			FullName = DomainUtils.GetProperty<string>(searchResult, "displayName");
			if (FullName == null)
			{
				FullName = DomainUtils.GetProperty<string>(searchResult, "cn");
				if (FullName == null)
					FullName = DomainUtils.GetProperty<string>(searchResult, "name");
			}

			Mail = DomainUtils.GetProperty<string>(searchResult, "mail");

			SetIsEnabled((DomainUtils.GetProperty<int>(searchResult, "userAccountControl") & 0x0002) == 0);

			var groupsBuilder = new StringBuilder();
			foreach (string group in DomainUtils.GetPropertyCollection<string>(searchResult, "memberOf"))
				if (group != null)
				{
					// A decent, sloppy way to get just the CN from a string like:
					// "CN=Group Name,OU=Unit,DC=example,DC=com"
					int cnIndex = group.IndexOf("CN=", StringComparison.OrdinalIgnoreCase);
					if (cnIndex >= 0)
					{
						cnIndex += 3;
						int end = group.IndexOf(',', cnIndex);
						if (end < 0)
							end = group.Length;

						if (groupsBuilder.Length > 0)
							groupsBuilder.Append(", ");
						groupsBuilder.Append(group.Substring(cnIndex, end - cnIndex));
					}
				}
			SetGroups(groupsBuilder.ToString());
		}
		#endregion Constructors

		#region Properties

		#region LogOn
		/// <summary>
		/// Gets the log-on name.
		/// </summary>
		/// <value>The log-on.</value>
		public string LogOn
		{
			get { return m_logOn; }
		}

		private void SetLogOn(string value)
		{
			m_logOn = value;
		}
		#endregion LogOn

		#region Groups
		/// <summary>
		/// Gets a comma separated list of groups the user belongs to.
		/// </summary>
		/// <value>The groups.</value>
		public string Groups
		{
			get { return m_groups; }
		}

		private void SetGroups(string value)
		{
			m_groups = value;
		}
		#endregion Groups

		#region IsEnabled
		/// <summary>
		/// Gets a value indicating whether the user account is enabled.
		/// </summary>
		/// <value><c>true</c> if the user account is enabled;<c>false</c> otherwise.</value>
		public bool IsEnabled
		{
			get { return m_isEnabled; }
		}

		private void SetIsEnabled(bool value)
		{
			m_isEnabled = value;
		}
		#endregion IsEnabled
		#endregion Properties

		#region Overrides of IntegrationUser

		/// <summary>
		/// Gets the groups and projects to which the user belongs.
		/// </summary>
		/// <returns>The string representing the user's groups and projects.</returns>
		public override string UserGroupsAndProjects
		{
			get { return Groups; }
		}

		/// <summary>
		/// Gets the string representing the user that is displayed in the user list.
		/// </summary>
		/// <value>
		/// The string representing the user that is displayed in the user list.
		/// </value>
		public override string DisplayName
		{
			get
			{
				return IsEnabled ? base.DisplayName : String.Format(CultureInfo.InvariantCulture, "(Archived) {0}", FullName);
			}
		}
		#endregion
	}
}
