/*
 * Implements ICommentHighlighter by forwarding to static TextHighlightTaggerProvider methods.
 * Highlighting schedules an editor sync for a comment in a file, and custom actions run once that
 * file is ready.
 */
namespace Devart.ReviewAssistant
{
    public class VsCommentHighlighter : ICommentHighlighter
    {
        public VsCommentHighlighter()
        {
        }
        public void HighlightComment(string filePath, System.Guid commentId)
        {
            TextHighlightTaggerProvider.ScheduleEditorSync(filePath, commentId);
        }

        public void PerformCustomAction(string filePath, System.Action action)
        {
            TextHighlightTaggerProvider.InvokeWhenFileReady(filePath, action);
        }
    }
}
