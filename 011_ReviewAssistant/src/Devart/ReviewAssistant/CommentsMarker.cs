/*
 * Holds the comments shown at one marker in a text view and builds their UI on demand. GetMarkerUI
 * creates a MarkerUICompound from view models of the current comments on first use and reuses it
 * until ResetMarkerUI clears it, so a change to the comment list shows only after a reset.
 * GetLineIndex takes the line from the span the manager holds for the first comment.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Devart.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant {
  public class CommentsMarker : IDisposable {
    private readonly MarkersManager markersManager;
    private readonly List<Comment> comments;

    private MarkerUICompound markerUI;
    private ITextView textView;

    public CommentsMarker(MarkersManager manager, ITextView textView) {
      this.markersManager = manager;
      this.comments = new List<Comment>();
      this.textView = textView;
    }

    internal MarkersManager GetManager() {
      return this.markersManager;
    }

    internal ITextView GetTextView() {
      return this.textView;
    }

    internal IList<Comment> GetComments() {
      return this.comments;
    }

    internal MarkerUICompound GetMarkerUI() {
      if (this.markerUI == null)
        this.markerUI = CreateMarkerUICompound();

      return this.markerUI;
    }

    internal int GetLineIndex() {
      if (GetComments().Count > 0) {
        TextSpan ts = markersManager.GetSpan(GetComments()[0].Id);
        if (ts != null)
          return ts.StartPosition.LineIndex;
      }
      // Returns 0 when there are no comments or the first one has no span, the same as a marker on
      // the first line.
      return 0;
    }
    public void Dispose() {
      this.comments.Clear();
    }
    internal void ResetMarkerUI() {
      this.markerUI = null;
    }

    private MarkerUICompound CreateMarkerUICompound() {
      // Throws when there are no comments, so GetMarkerUI needs at least one comment.
      if (GetComments().Count == 0)
        throw new InvalidOperationException();

      CommentViewModel[] cvm = new CommentViewModel[GetComments().Count];
      for (int i = 0; i < cvm.Length; i++)
        cvm[i] = new CommentViewModel(GetComments()[i], false);
      return new MarkerUICompound(this, cvm);
    }

  }//class
}//ns
