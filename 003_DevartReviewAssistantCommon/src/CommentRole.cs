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
		Reviewer = 3,

		// Other names callers use for the same roles.

		[Description("Moderator")]
		Administrator = Moderator,

		[Description("Moderator")]
		None = Moderator,

		[Description("Moderator")]
		ProjectMember = Moderator,

		// The comment's author, i.e. its creator.
		[Description("Creator")]
		Author = Creator,

		[Description("Creator")]
		AuthorProject = Creator,

		[Description("Reviewer")]
		Any = Reviewer
	}
}
