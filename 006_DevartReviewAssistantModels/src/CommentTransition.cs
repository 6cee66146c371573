/*
 * Describes one status transition: the roles allowed to perform it, the statuses it starts from
 * and the status it leads to. Values are set once in the constructor, and the arrays are kept as
 * passed, not copied.
 */
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Models
{
	public class CommentTransition
	{
		public CommentTransition(CommentTransitionType transitionType, CommentRole[] roles, CommentStatus[] statusesFrom, CommentStatus statusTo)
		{
			this.TransitionType = transitionType;
			this.Roles = roles;
			this.StatusesFrom = statusesFrom;
			this.StatusTo = statusTo;
		}

		public CommentTransitionType TransitionType { get; private set; }

		public CommentRole[] Roles { get; private set; }

		public CommentStatus[] StatusesFrom { get; private set; }

		public CommentStatus StatusTo { get; private set; }
	}
}
