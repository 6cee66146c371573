/*
 * The rules behind CommentViewModel's status commands (Reopen leads to Open, Finish to Fixed, Close to
 * Closed): which transition the Close command checks, and whether the current user's comment roles
 * allow a transition from the comment's status. They stand apart from the view model, whose fields
 * are WPF types, so that they can be checked without WPF (tests/ViewModelTests.cs).
 */
using System.Collections.Generic;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
	public static class CommentStatusRules
	{
		/// <summary>
		/// A defect, or any comment of a project that does not use the simple workflow, is closed
		/// strictly (once fixed).
		/// </summary>
		public static CommentTransitionType GetCloseTransition(bool hasDefect, bool simpleWorkflow)
		{
			if (hasDefect || !simpleWorkflow)
			{
				return CommentTransitionType.CloseStrict;
			}
			return CommentTransitionType.CloseRegular;
		}

		public static bool CanDoTransition(CommentTransitionType type, IList<CommentRole> roles, CommentStatus status, bool hasDefect)
		{
			return CommentWorkflow.CanDoTransition(type, roles, status, hasDefect);
		}
	}
}
