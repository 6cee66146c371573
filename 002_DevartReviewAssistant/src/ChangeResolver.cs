/*
 * Hooks the storage's change-resolution and auto-update events once, through Initialize, and
 * answers them through the view layer.
 */
using System.ComponentModel;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
  public class ChangeResolver
  {
    private static ChangeResolver instance;

    private ChangeResolver()
    {
      Storage.Instance.ResolveChanges += OnResolveChanges;
      Storage.Instance.AutoUpdating += OnAutoUpdating;
    }

    public static void Initialize()
    {
      if (instance == null) {
        instance = new ChangeResolver();
      }
    }


    /// <summary>
    /// Blocks an automatic update while a context menu is open.
    /// </summary>
    private void OnAutoUpdating(object sender, CancelEventArgs e)
    {
      e.Cancel = View.MenuListening.HasOpenContextMenu();
    }

    /// <summary>
    /// When applying, runs each change's commit action with the silent-mode flag; otherwise runs
    /// its cancel action. A change with no action counts as successful. A failure shows the
    /// change's description as an error and sets Cancel, but the loop still goes through the
    /// remaining changes.
    /// </summary>
    private void OnResolveChanges(object sender, Devart.Common.CancelParamEventArgs<ResolveChangesData> e)
    {
      if (e.Param.ApplyChanges) {
        e.Cancel = false;
        foreach (var change in e.Param.ChangesCollection) {
          if (change.CommitAction != null && !change.CommitAction.Invoke(e.Param.SilentMode)) {
            View.MessageWindow.Show("", View.MessageIconType.Error, change.Description);
            e.Cancel = true;
          }
        }
      }
      else {
        e.Cancel = false;
        foreach (var change in e.Param.ChangesCollection) {
          if (change.CancelAction != null && !change.CancelAction()) {
            View.MessageWindow.Show("", View.MessageIconType.Error, change.Description);
            e.Cancel = true;
          }
        }
      }
    }
  }
}
