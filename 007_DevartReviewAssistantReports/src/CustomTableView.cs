/*
 * Grid table view that shows its filter editor as a modal floating dialog hosted by
 * ReportsCore.ReportsControl instead of the built-in editor. The created container is written into
 * a non-public field via reflection and cleared again by FilterEditorHidden when the dialog hides.
 * DialogContainer also keeps any owning popup editor open while the dialog is up.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using System.Reflection;
using System.Windows;

namespace Devart.ReviewAssistant.Reports
{
  public class CustomTableView : TableView
  {
    public CustomTableView()
    {
      FilterEditorCreated += (sender, args) =>
        {
          var parameters = new FloatingContainerParameters
            {
              Title = "Filter Editor",
              AllowSizing = true,
              ShowApplyButton = true,
              Icon = DevExpress.Xpf.Core.Native.ImageHelper.CreateImageFromCoreEmbeddedResource("DevExpress.Xpf.Core.CoreAssemblyIcon.ico")
            };

          var container = DialogContainer(args.FilterControl, new Size(500, 350), parameters);
          // Field lookup uses the runtime type; if no such field is found, nothing is stored.
          SetFilterEditorFloatingContainer(container);
          if (container != null)
          {
            container.FlowDirection = FlowDirection;
            container.Hidden += FilterEditorHidden;
            // Marked handled only when a dialog was shown, so otherwise the grid proceeds with its
            // default editor.
            args.Handled = true;
          }
        };
    }

    private void SetFilterEditorFloatingContainer(FloatingContainer value)
    {
      var fieldInfo = GetType().GetField("FilterEditorFloatingContainer", BindingFlags.Instance | BindingFlags.NonPublic);
      if (fieldInfo != null)
        fieldInfo.SetValue(this, value);
    }

    FloatingContainer DialogContainer(FrameworkElement content, Size size, FloatingContainerParameters parameters)
    {
      // The view may sit inside a popup editor; its StaysPopupOpen is saved and forced true so the
      // popup survives focus moving to the dialog.
      var editContent = BaseEdit.GetOwnerEdit(this) as PopupBaseEdit;
      bool? staysPopupOpen = false;
      editContent.Do(x => 
      {
        staysPopupOpen = x.StaysPopupOpen;
        x.StaysPopupOpen = true;
      });
      var dialogContainer = FloatingContainer.ShowDialogContent(content, DataControl, size, parameters, ReportsCore.ReportsControl);
      if (dialogContainer != null)
      {
        RoutedEventHandler closeEvent = null;
        // Removes itself so it runs once, returns focus to the grid and restores the saved
        // StaysPopupOpen value.
        closeEvent = (sd, se) =>
        {
          dialogContainer.Hidden -= closeEvent;
          DataControl.Focus();
          editContent.Do(x => x.StaysPopupOpen = staysPopupOpen);
        };
        dialogContainer.Hidden += closeEvent;
      }

      return dialogContainer;
    }

    private void FilterEditorHidden(object sender, RoutedEventArgs e)
    {
      var container = sender as FloatingContainer;
      if (container != null)
      {
        container.Hidden -= FilterEditorHidden;
        // Clearing the stored container lets the next filter-editor request open a fresh dialog.
        SetFilterEditorFloatingContainer(null);
      }
    }
  }
}
