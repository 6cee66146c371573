/*
 * Highlights a comment by id in a file, or runs an action there.
 */
using System;

namespace Devart.ReviewAssistant
{
	public interface ICommentHighlighter
	{
		void HighlightComment(string filePath, Guid commentId);

		void PerformCustomAction(string filePath, Action action);
	}
}
