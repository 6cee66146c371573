/*
 * Runs a file tree item's review command on double-click and can block its context menu. A static
 * weak reference remembers the control that got the last single left click. A double-click
 * executes PerformReviewOperationCommand only when that same control is still remembered.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
    /// Interaction logic for FileItemControl.xaml
    /// </summary>
    public partial class FileItemControl
    {
        private static WeakReference _singleClickSelectedItem;

        public FileItemControl()
            : base()
        {
            InitializeComponent();
        }

        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            if(e.ChangedButton == System.Windows.Input.MouseButton.Left && e.ClickCount == 1)
            {
                _singleClickSelectedItem = new WeakReference(this);
                return;
            }
            else
            if(e.ClickCount == 2 && _singleClickSelectedItem != null && _singleClickSelectedItem.IsAlive && _singleClickSelectedItem.Target == this)
            {
                _singleClickSelectedItem = null;
                FileItemViewModel fileItemModel = DataContext as FileItemViewModel;
                if(fileItemModel != null && fileItemModel.PerformReviewOperationCommand != null)
                    fileItemModel.PerformReviewOperationCommand.Execute(null);
            }
            // Every click except a left single click clears the reference. A right click or a
            // stray double-click therefore cancels the pending match, and only a double-click
            // whose first click hit this control runs the command.
            _singleClickSelectedItem = null;
        }

        private void treeViewItemStackPanel_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ContextMenu contextMenu = this.ContextMenu;
            FileItemViewModel fileItemModel = DataContext as FileItemViewModel;
            if(contextMenu != null && fileItemModel != null)
            {
                // The menu is kept only for reviewers or when IsOneOrRenamedFileSelected is true.
                // For non-reviewers, ReviewRepositoryViewModel must be non-null.
                e.Handled = !fileItemModel.IsReviewer && !fileItemModel.ReviewRepositoryViewModel.IsOneOrRenamedFileSelected;
            }
        }
    }
}
