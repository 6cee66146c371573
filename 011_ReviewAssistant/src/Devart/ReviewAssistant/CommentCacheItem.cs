/*
 * Read-only pair of a comment id and the text span it covers, both fixed by the constructor.
 */
using System;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant {
  public class CommentCacheItem {
    public CommentCacheItem(Guid commentId, TextSpan span) {
      this.commentId = commentId;
      this.span = span;
    }
    public Guid CommentId {
      get { return this.commentId; }
    }
    public TextSpan Span {
      get { return this.span; }
    }
    private Guid commentId;
    private TextSpan span;

  }//class
}//ns
