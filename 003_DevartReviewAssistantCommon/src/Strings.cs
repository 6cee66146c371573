namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// LDAP names and search filters used by <see cref="DomainUtils"/>.
	/// The filters given to DomainUtils.SearchUser are formatted once more with the domain name, so a literal brace is doubled there.
	/// </summary>
	internal static class Strings
	{
		public const string ConstantDistinguishedName = "distinguishedName";

		public const string ConstantObjectSid = "objectSid";

		public const string DomainUserGuidSearchFilter = "(&(objectCategory=person)(objectClass=user)(objectGUID={0}))";

		// Opens an "or" group: the filters appended after it add conditions, and the last one closes it.
		public const string DomainUserSearchFilter = "(|";

		public const string DomainUserFriendlySearchFilter = "(sAMAccountName={0})";

		public const string DomainUserLongSearchFilter = "(userPrincipalName={0}))";

		public const string DomainUserSIDSearchFilter = "(objectSid={0})";

		public const string DomainUserDisplayNameFilter = "(&(objectCategory=person)(objectClass=user)(displayName={0}))";

		// Closed by DomainUtils.GetDomainUsers.
		public const string DomainUserSearchFilterForBinding = "(&(objectCategory=person)(objectClass=user)";

		// Opens an "or" group that DomainUtils.GetDomainUsers closes after the distinguished names.
		public const string DomainUserLongSearchFilterForBinding = "(|(sAMAccountName={0})(userPrincipalName={0})(displayName={0})(mail={0})";

		public const string DomainUserDistinguishedNameSearchFilterForBinding = "(distinguishedName={0})";
	}
}
