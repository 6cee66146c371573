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
		Defect = 3,

		// Other names callers use for the same types (the stored value is the one above).

		[Description("Comment")]
		None = Comment,

		[Description("Comment")]
		UsualComment = Comment,

		[Description("Comment")]
		Suggestion = Comment,

		[Description("Comment")]
		CodeReview = Comment,

		[Description("Comment")]
		Resolved = Comment,

		[Description("Should fix")]
		Improvement = Recommendation,

		[Description("Should fix")]
		NotDefect = Recommendation,

		[Description("Question")]
		Discussion = Question,

		[Description("Question")]
		InformationalReview = Question,

		[Description("Question")]
		New = Question,

		[Description("Must fix")]
		Issue = Defect,

		[Description("Must fix")]
		Task = Defect,

		[Description("Must fix")]
		Unresolved = Defect
	}
}
