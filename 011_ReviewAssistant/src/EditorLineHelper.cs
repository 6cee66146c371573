/*
 * Maps an editor view line to its zero-based line number in the view's current snapshot, after
 * rejecting null arguments.
 */
using System;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;

internal sealed class EditorLineHelper {
  public EditorLineHelper() {
  }

  public static int GetLineNumber(IWpfTextView textView, ITextViewLine line) {
    if (textView == null)
      throw new ArgumentNullException(ResourceStringLoader.DecodeString(-128139202));
    if (line == null)
      throw new ArgumentNullException(ResourceStringLoader.DecodeString(-128137771));

    // Uses the line's start position, so each visual row of a wrapped line reports its buffer line
    // number.
    return textView.TextSnapshot.GetLineNumberFromPosition(line.Start.Position);
  }
}//class
