/*
 * The part of FileItemOpenAction that GetLeftRevisionIdByBranch needs and the repository lacks:
 * the marks it puts on each revision of the history it walks (written from that method).
 */
using System;

namespace Devart.ReviewAssistant
{
  internal abstract partial class FileItemOpenAction
  {
    [Flags]
    private enum RevisionFlags
    {
      None = 0,
      /// <summary>A revision of the review.</summary>
      Creative = 1,
      /// <summary>An ancestor of the review's last revision.</summary>
      Target = 2,
      /// <summary>An ancestor of the review's base revision.</summary>
      Base = 4,
      /// <summary>A revision of the review or one that follows one.</summary>
      CreativeDescendant = 8
    }
  }
}
