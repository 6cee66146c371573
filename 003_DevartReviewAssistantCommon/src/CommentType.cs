/*
 * Comment kinds with display labels: Recommendation shows as "Should fix" and Defect as "Must
 * fix".
 */
using System.ComponentModel;

namespace Devart.ReviewAssistant.Common
{
	public enum CommentType
	{
		[Description("Comment")]
		Comment = 0,

		[Description("Should fix")]
		Recommendation = 1,

		[Description("Question")]
		Question = 2,

		[Description("Must fix")]
		Defect = 3
	}
}
