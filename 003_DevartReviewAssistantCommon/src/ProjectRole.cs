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
		Owner = 2,

		// Other names callers use for the same roles (the stored value is the one above).

		[Description("Viewer")]
		None = Viewer,

		[Description("Viewer")]
		NotMember = Viewer,

		[Description("Viewer")]
		Unassigned = Viewer,

		[Description("Viewer")]
		Observer = Viewer,

		[Description("Member")]
		Developer = Member,

		[Description("Member")]
		ProjectMember = Member,

		[Description("Member")]
		Reviewer = Member,

		[Description("Member")]
		ReviewerAuthor = Member,

		[Description("Owner")]
		ProjectManager = Owner,

		[Description("Owner")]
		Manager = Owner,

		[Description("Owner")]
		Administrator = Owner,

		[Description("Owner")]
		ProjectAdministrator = Owner,

		[Description("Owner")]
		Admin = Owner,

		[Description("Owner")]
		Moderator = Owner,

		// ReportGenerator keeps the projects where the user has this role (reports are for owners).
		[Description("Owner")]
		Author = Owner,

		// The server passes these two as the "project owner" flag of its review-role builder.
		[Description("Owner")]
		ReviewReader = Owner,

		[Description("Owner")]
		ProjectDeveloper = Owner
	}
}
