/*
 * Base for the add-in's tool windows. The constructor fills the pane with the control from the
 * supplied factory, or with a text box: a message when the package is not initialized, or the
 * exception details when creation fails. It reports errors instead of throwing them. As a command
 * target it handles two ids of the standard command set, sending one to CancelManager through the
 * overridable Cancel and the other to help, and answers everything else as not handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Devart.Common;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant
{
  public abstract class ReviewAssistantToolWindow : ToolWindowPane, IOleCommandTarget
  {
    /// <summary>
    /// The base pane gets a null service provider.
    /// </summary>
    public ReviewAssistantToolWindow(string caption, int bitmapIndex, string toolWindowId, Func<Control> createControl)
      : base((System.IServiceProvider) null)
    {
      string str = toolWindowId;
      try
      {
        this.Caption = caption;
        if (!ReviewAssistantPackage.IsInitialized)
        {
          this.Content = (object) new TextBox()
          {
            Text = ResourceStringLoader.DecodeString(-128137457)
          };
        }
        else
        {
          // The bitmap resource id is 300 plus the suffix from the resource manager.
          this.BitmapResourceID = 300 + GlobalServiceProvider.GetService<IResourceManager>().GetResourcesSuffix();
          this.BitmapIndex = bitmapIndex;
          try
          {
            Control control = createControl();
            // Scroll tracking starts on Loaded and is keyed by the tool window id captured in str.
            control.Loaded += (RoutedEventHandler) ((param0, param1) => MouseScrollHelper.Track((UIElement) param0, str));
            this.Content = (object) control;
          }
          catch (Exception ex)
          {
            this.Content = (object) new TextBox()
            {
              Text = ExceptionInfoGenerator.GetExceptionInfo(ex)
            };
            // Rethrows after showing the details so the outer catch reports the exception, and the
            // text box stays as content.
            throw;
          }
        }
      }
      catch (Exception ex)
      {
        VsOperationFailedProvider.HandleException(ex);
      }
    }

    public sealed override void OnToolWindowCreated()
    {
      try
      {
        base.OnToolWindowCreated();
      }
      catch (Exception ex)
      {
        VsOperationFailedProvider.HandleException(ex);
      }
    }

    /// <summary>
    /// Returns 0 when handled. The cancel id counts as handled only if Cancel(true) succeeds;
    /// otherwise it falls through to the not-handled code.
    /// </summary>
    public int Exec(ref System.Guid pguidCmdGroup, uint nCmdID, uint nCmdexecopt, IntPtr pvaIn, IntPtr pvaOut)
    {
      try
      {
        if (pguidCmdGroup == VsMenus.guidStandardCommandSet97)
        {
          switch (nCmdID)
          {
            case 289:
              if (this.Cancel(true))
                return 0;
              break;
            case 377:
              ActionsManager.Get<HelpAction>().Execute(Array.Empty<object>());
              return 0;
          }
        }
      }
      catch (Exception ex)
      {
        VsOperationFailedProvider.HandleException(ex);
        return -2147221245;
      }
      return -2147221248;
    }

    public int QueryStatus(ref System.Guid pguidCmdGroup, uint cCmds, OLECMD[] prgCmds, IntPtr pCmdText)
    {
      try
      {
        if (pguidCmdGroup == VsMenus.guidStandardCommandSet97)
        {
          // Only the first entry of prgCmds is examined, and cCmds is not used.
          switch (prgCmds[0].cmdID)
          {
            case 289:
              if (this.Cancel(false))
                return 0;
              break;
            case 377:
              return 0;
          }
        }
      }
      catch (Exception ex)
      {
        VsOperationFailedProvider.HandleException(ex);
        return -2147221245;
      }
      return -2147221248;
    }

    protected sealed override void OnClose()
    {
      try
      {
        base.OnClose();
      }
      catch (Exception ex)
      {
        VsOperationFailedProvider.HandleException(ex);
      }
    }

    /// <summary>
    /// perform is false for status queries and true for execution.
    /// </summary>
    protected virtual bool Cancel(bool perform) => CancelManager.Instance.Cancel(perform);
  }
}
