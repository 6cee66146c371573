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
		Removed = 2,

		// Other names callers use for the same operations (the stored value is the one above).

		[Description("Modified")]
		Modify = Modified,

		[Description("Modified")]
		Modification = Modified,

		[Description("Modified")]
		Updated = Modified,

		[Description("Modified")]
		Edit = Modified,

		[Description("Modified")]
		None = Modified,

		[Description("Added")]
		Add = Added,

		[Description("Added")]
		Addition = Added,

		[Description("Added")]
		New = Added,

		[Description("Removed")]
		Delete = Removed,

		[Description("Removed")]
		Deleted = Removed,

		[Description("Removed")]
		Deletion = Removed,

		[Description("Removed")]
		Replaced = Removed
	}
}
