/*
 * Comment participant roles, each carrying a Description attribute with its display label.
 */
using System.ComponentModel;

namespace Devart.ReviewAssistant.Common
{
	public enum CommentRole
	{
		[Description("Moderator")]
		Moderator = 0,

		[Description("Assignee")]
		Assignee = 1,

		[Description("Creator")]
		Creator = 2,

		[Description("Reviewer")]
		Reviewer = 3
	}
}
