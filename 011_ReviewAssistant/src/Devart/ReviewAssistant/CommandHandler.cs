/*
 * Registers menu commands with the OleMenuCommandService, each backed by an IAction. AssignCommand
 * wraps the action in an OleMenuCommand whose invoke handler opens the tool windows and runs the
 * action, and whose BeforeQueryStatus handler copies the action's visibility, latched state and
 * enabled state onto the command. Both handlers look for GetCurrentFrame in the current stack
 * trace; when it is present they skip the action, or hide and disable the command. Any change to
 * the stored comments asks for a command UI update.
 */
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Shell;
using Devart.Common;
using Devart.Common.IoC;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant {
  public class CommandHandler {
    public CommandHandler(OleMenuCommandService mcs) {
      if (mcs == null)
        throw new ArgumentNullException("mcs");
      this.mcs = mcs;
      Storage.Instance.Comments.Changed.AddHandler<CommandHandler>(this, CommentsChanged);
    }

    private OleMenuCommandService MenuService {
      get { return this.mcs; }
    }

    public void AssignCommand(uint commandId, IAction actionHandler) {
      // Uses the package's command set GUID as the menu group.
      AssignCommand(PackageGuids.CommandSetGuid, commandId, actionHandler);
    }
    public void AssignCommand(Guid menuGroup, uint commandId, IAction actionHandler) {
      IAction action = actionHandler;
      if (action == null)
        throw new ArgumentNullException("actionHandler");

      // The uint id is cast to int; ids above int.MaxValue wrap to negative values.
      CommandID id = new CommandID(menuGroup, (int)commandId);
      OleMenuCommand menuCommand = new OleMenuCommand(new EventHandler(delegate(object sender, EventArgs e) {
        try {
          // Tool windows are opened before the stack check, so they open even when the action is
          // skipped.
          ToolWindowOpener.OpenToolWindows();
          if (!Environment.StackTrace.Contains("GetCurrentFrame")) {
            action.Execute();
          }
        }
        catch (Exception ex) {
          VsOperationFailedProvider.HandleException(ex);
        }
      }),
      id);

      menuCommand.BeforeQueryStatus += new EventHandler(
        delegate(object sender, EventArgs e) {
          try {
            // Both interfaces are optional; an action that lacks one leaves Visible or Checked at
            // its current value.
            IVisibleAction ia = action as IVisibleAction;
            ILatchedAction la = action as ILatchedAction;
            if (Environment.StackTrace.Contains("GetCurrentFrame")) { // fix bug for possible deadlock in VS. 
              menuCommand.Visible = false;
              menuCommand.Enabled = false;
            }
            else {
              if (ia != null)
                menuCommand.Visible = ia.Visible;
              if (la != null)
                menuCommand.Checked = la.Latched;
              menuCommand.Enabled = action.Enabled;
            }
          }
          catch (Exception ex) {
            // Status query failures are only traced, while failures when running the action go
            // through HandleException.
            VsOperationFailedProvider.TraceException(ex);
          }
        });
      this.MenuService.AddCommand(menuCommand);
    }

    private void CommentsChanged(object sender, ItemChangesEventArgs<Comment> args) {
      VsDocumentUtils.UpdateCommandsUI();
    }

    private OleMenuCommandService mcs;
  }//CommandHandler
}//ns
