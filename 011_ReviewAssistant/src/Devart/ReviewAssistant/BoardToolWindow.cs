/*
 * Tool window that hosts the board control and brings itself to the front when a comment or review
 * navigation event is raised. The constructor passes the title and a factory returning the shared
 * BoardControl instance, and subscribes to the event aggregator only when the resulting content is
 * a BoardControl; Dispose removes both handlers before base disposal.
 */
using System;
using System.Windows.Controls;
using Microsoft.VisualStudio.Shell.Interop;
using Devart.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant {
  [System.Runtime.InteropServices.Guid("5c0a8096-0216-4116-858a-17792a4fdd91")]
  public class BoardToolWindow : ReviewAssistantToolWindow {
    public BoardToolWindow()
      : base(Strings.BoardToolWindowTitle, 0, "R3B71426E6C2C466B9F139157979D25FA", delegate() { return BoardControl.GetInstance(true); }) {
      BoardControl boardControl = this.Content as BoardControl;
      if (boardControl != null) {
        EventAggregator.Instance.NavigateToComment += new ParamEventHandler<Comment>(BoardControl_NavigateToComment);
        EventAggregator.Instance.NavigateToReview += new ParamEventHandler<Review>(BoardControl_NavigateToReview);
      }
    }

    protected override void Dispose(bool disposing) {
      // New delegate instances still remove the handlers, since delegates compare equal by target
      // and method.
      EventAggregator.Instance.NavigateToComment -= new ParamEventHandler<Comment>(BoardControl_NavigateToComment);
      EventAggregator.Instance.NavigateToReview -= new ParamEventHandler<Review>(BoardControl_NavigateToReview);
      base.Dispose(disposing);
    }

    private void BoardControl_NavigateToComment(object sender, ParamEventArgs<Comment> e) {
      IVsWindowFrame frame = this.Frame as IVsWindowFrame;
      // The event argument is not used; the handler only shows the frame.
      frame.Show();
    }

    private void BoardControl_NavigateToReview(object sender, ParamEventArgs<Review> e) {
      IVsWindowFrame frame = this.Frame as IVsWindowFrame;
      frame.Show();
    }
  }//class
}//ns
