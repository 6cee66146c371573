using System.ComponentModel;

namespace Devart.ReviewAssistant.Common
{
	public enum RepositoryType
	{
		[Description("Custom")]
		None = 0,

		[Description("SVN")]
		SVN = 1,

		[Description("Mercurial")]
		Mercurial = 2,

		[Description("TFS")]
		TFS = 3,

		[Description("Git")]
		Git = 4,

		[Description("Perforce")]
		Perforce = 5,

		// Type not chosen or not recognized: a new repository starts with it, and the repository
		// validator handles it next to None, as a separate case.
		[Description("Unknown")]
		Unknown = 6,
	}
}
