/*
 * Project membership roles from Viewer to Owner, with display labels.
 */
using System.ComponentModel;

namespace Devart.ReviewAssistant.Common
{
	public enum ProjectRole
	{
		[Description("Viewer")]
		Viewer = 0,

		[Description("Member")]
		Member = 1,

		[Description("Owner")]
		Owner = 2
	}
}
