/*
 * Keeps at most one border highlight tag, carrying a comment string, over a range of a text
 * buffer. HighlightSpan clears the existing tags and adds one tracking span built from line and
 * column positions clamped to the current snapshot. RemoveAllTags only clears. Failures during an
 * update go to VsOperationFailedProvider instead of propagating.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using System;

namespace Devart.ReviewAssistant
{
    internal sealed class TextHighlightBorderTager : SimpleTagger<TextHighlightBorderTag>
    {
        private readonly ITextBuffer _sourceBuffer;

        public TextHighlightBorderTager(ITextView textView, ITextBuffer sourceBuffer)
            : base(sourceBuffer)
        {
            _sourceBuffer = sourceBuffer;
        }

        internal ITextBuffer GetTextBuffer()
        {
            return _sourceBuffer;
        }

        public void RemoveAllTags()
        {
            this.RemoveTagSpans((s) => true);
        }

        public void HighlightSpan(TextSpan textSpan, string comment)
        {
            try
            {
                // The removal and the creation run inside one Update batch, so tag-change
                // notifications are raised once, when the batch is disposed.
                using (this.Update())
                {
                    this.RemoveTagSpans((s) => true);
                    int startPos = TextPosToPos(textSpan.StartPosition);
                    int endPos = TextPosToPos(textSpan.EndPosition);
                    ITextSnapshot snapshot = _sourceBuffer.CurrentSnapshot;
                    // The end position is inclusive, hence the +1. The length is capped so the
                    // span never runs past the snapshot end: start 10 and end 14 in a 12-character
                    // buffer give min(2, 5) = 2.
                    this.CreateTagSpan(snapshot.CreateTrackingSpan(startPos, Math.Min(snapshot.Length - startPos, endPos - startPos + 1), SpanTrackingMode.EdgePositive), new TextHighlightBorderTag(comment));
                }
            }
            catch (Exception ex)
            {
                VsOperationFailedProvider.HandleException(ex, "Failed to update tags");
            }
        }

        private int TextPosToPos(TextPosition pos)
        {
            ITextSnapshot snapshot = _sourceBuffer.CurrentSnapshot;
            int lineIndex = Math.Min(pos.LineIndex, snapshot.LineCount - 1);
            ITextSnapshotLine line = snapshot.GetLineFromLineNumber(lineIndex);
            // Out-of-range positions map to the nearest valid point. The line index is clamped to
            // the last line, and the column to the line's last character, or 0 on an empty line.
            int charCount = Math.Max(0, line.Length - 1);
            return line.Start.Position + Math.Min(pos.ColumnIndex, charCount);
        }
    }
}
