using System;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// Represents a user found in an external directory (a domain, a TFS server) that can be imported.
	/// </summary>
	public class IntegrationUser
	{
		#region Fields
		private string m_shortLogOn;
		private string m_fullName;
		private string m_mail;
		private string m_externalServerUrl;
		private string m_externalUserId;
		private Guid? m_guid;
		#endregion Fields

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="IntegrationUser"/> class.
		/// </summary>
		protected IntegrationUser()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="IntegrationUser"/> class.
		/// </summary>
		/// <param name="shortLogOn">The short log-on name of the user.</param>
		/// <param name="fullName">The full name of the user.</param>
		/// <param name="mail">The mail of the user.</param>
		/// <param name="externalServerUrl">The URL of the server the user comes from.</param>
		/// <param name="externalUserId">The identifier of the user on that server.</param>
		public IntegrationUser(string shortLogOn, string fullName, string mail, string externalServerUrl, string externalUserId)
		{
			m_shortLogOn = shortLogOn;
			m_fullName = fullName;
			m_mail = mail;
			m_externalServerUrl = externalServerUrl;
			m_externalUserId = externalUserId;
		}
		#endregion Constructors

		#region Properties
		public string ShortLogOn
		{
			get { return m_shortLogOn; }
			set { m_shortLogOn = value; }
		}

		public string FullName
		{
			get { return m_fullName; }
			set { m_fullName = value; }
		}

		public string Mail
		{
			get { return m_mail; }
			set { m_mail = value; }
		}

		public string ExternalServerUrl
		{
			get { return m_externalServerUrl; }
		}

		public string ExternalUserId
		{
			get { return m_externalUserId; }
		}

		/// <summary>
		/// Gets or sets the directory identifier of the user.
		/// </summary>
		public Guid? Guid
		{
			get { return m_guid; }
			set { m_guid = value; }
		}

		/// <summary>
		/// Gets the string representing the user that is displayed in the user list.
		/// </summary>
		public virtual string DisplayName
		{
			get { return string.IsNullOrEmpty(FullName) ? ShortLogOn : FullName; }
		}

		/// <summary>
		/// Gets the groups and projects to which the user belongs.
		/// </summary>
		public virtual string UserGroupsAndProjects
		{
			get { return string.Empty; }
		}
		#endregion Properties
	}
}
