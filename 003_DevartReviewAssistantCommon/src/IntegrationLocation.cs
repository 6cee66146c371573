using System.Collections.Generic;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// Represents a location (a domain unit, a team) in an external directory, with its child locations.
	/// </summary>
	public class IntegrationLocation
	{
		#region Fields
		private readonly IntegrationLocation m_parent;
		private readonly string m_name;
		private readonly List<IntegrationLocation> m_children = new List<IntegrationLocation>();
		#endregion Fields

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="IntegrationLocation"/> class.
		/// </summary>
		/// <param name="parent">The parent location.</param>
		/// <param name="name">The location name.</param>
		public IntegrationLocation(IntegrationLocation parent, string name)
		{
			m_parent = parent;
			m_name = name;
		}
		#endregion Constructors

		#region Properties
		public IntegrationLocation Parent
		{
			get { return m_parent; }
		}

		public string Name
		{
			get { return m_name; }
		}

		public List<IntegrationLocation> Children
		{
			get { return m_children; }
		}
		#endregion Properties
	}
}
