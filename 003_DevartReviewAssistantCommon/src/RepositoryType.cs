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
	}
}
