/*
 * Lists the transitions a comment can take. CloseRegular and CloseStrict both carry the
 * Description "Close", so that text alone does not tell them apart.
 */
using System.ComponentModel;

namespace Devart.ReviewAssistant.Models
{
    /// <summary>
	/// Comment transitions
	/// </summary>
	public enum CommentTransitionType
	{
        [Description("Finish")]
		Finish,

        [Description("Reopen")]
		Reopen,

        [Description("Close")]
		CloseRegular,

        [Description("Close")]
		CloseStrict,

        [Description("RevertClose")]
		RevertClose,
	}
}
