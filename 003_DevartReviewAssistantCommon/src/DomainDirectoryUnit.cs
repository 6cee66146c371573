using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// Represents a unit of the Microsoft .NET Framework's DirectoryEntry.
	/// </summary>
	public class DomainDirectoryUnit : IntegrationLocation
	{
		#region Fields
		private string m_distinguishedName;
		#endregion Fields

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="DomainDirectoryUnit"/> class.
		/// </summary>
		/// <param name="parent">The parent unit.</param>
		/// <param name="name">The unit name.</param>
		/// <param name="distinguishedName">The Distinguished Name of the unit.</param>
		public DomainDirectoryUnit(DomainDirectoryUnit parent, string name, string distinguishedName)
			: base(parent, name)
		{
			SetDistinguishedName(distinguishedName);
		}
		#endregion Constructors

		#region Properties

		#region DistinguishedName
		/// <summary>
		/// Gets the distinguished name of the unit.
		/// </summary>
		/// <value>The distinguished name.</value>
		public string DistinguishedName
		{
			get { return m_distinguishedName; }
		}

		private void SetDistinguishedName(string value)
		{
			m_distinguishedName = value;
		}
		#endregion DistinguishedName
		#endregion Properties
	}
}
