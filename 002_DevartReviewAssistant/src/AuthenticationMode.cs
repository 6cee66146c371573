/*
 * Authentication methods with fixed numeric values, each with a Description attribute holding a
 * readable label.
 */
using System.ComponentModel;

namespace Devart.ReviewAssistant
{
	public enum AuthenticationMode
	{
		[Description("Visual Studio Authentication")]
		VisualStudioAuthentication = 0,
		[Description("Windows Authentication")]
		WindowsAuthentication = 1,
		[Description("Basic Authentication")]
		BasicAuthentication = 2
	}
}
