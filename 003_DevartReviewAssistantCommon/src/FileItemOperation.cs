/*
 * Change kinds for a file item, each labelled through a Description attribute.
 */
using System.ComponentModel;

namespace Devart.ReviewAssistant.Common
{
	public enum FileItemOperation
	{
		[Description("Modified")]
		Modified = 0,

		[Description("Added")]
		Added = 1,

		[Description("Removed")]
		Removed = 2
	}
}
