using System.Windows.Controls;

namespace BehaviorHelpers
{
	/// <summary>
	/// A Label subtype that adds no members of its own.
	/// </summary>
	internal sealed class StyledLabel : Label
	{
	}
}
