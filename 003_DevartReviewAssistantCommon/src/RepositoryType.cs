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

		// Other names callers use for the same types (the stored value is the one above).

		[Description("Custom")]
		Local = None,

		[Description("Custom")]
		LocalVss = None,

		[Description("Custom")]
		Clearcase = None,

		[Description("Custom")]
		Files = None,

		[Description("SVN")]
		Svn = SVN,

		[Description("SVN")]
		Subversion = SVN,

		[Description("SVN")]
		RemoteVss = SVN,

		[Description("Mercurial")]
		Hg = Mercurial,

		[Description("Mercurial")]
		CSVN = Mercurial,

		[Description("TFS")]
		Tfs = TFS,

		[Description("TFS")]
		TeamFoundation = TFS,

		[Description("TFS")]
		TF = TFS,

		[Description("TFS")]
		TFVC = TFS,

		[Description("TFS")]
		TFSGit = TFS,

		[Description("TFS")]
		LocalSvn = TFS,

		[Description("Perforce")]
		Cvs = Perforce,

		[Description("Perforce")]
		CvsStandalone = Perforce,

		[Description("Perforce")]
		Remote = Perforce,

		[Description("Unknown")]
		NotSupported = Unknown,
	}
}
