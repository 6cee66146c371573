/*
 * Opens a related work item when the user double-clicks it in the list, and shows the user a
 * warning when navigation fails.
 */
namespace Devart.ReviewAssistant.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Resources;
    using Devart.ReviewAssistant.WorkItems;

    /// <summary>
    /// Interaction logic for ReviewWorkItemsControl.xaml
    /// </summary>
    public partial class ReviewWorkItemsControl : DisposableControl
    {
        #region Constructors (1) 

        public ReviewWorkItemsControl()
        {
            InitializeComponent();
        }

        #endregion Constructors 

        #region Methods (1) 

        // Private Methods (1) 

        private void RelatedWorkItemsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only an InvalidOperationException is caught and shown as a warning with its message;
            // other exceptions propagate.
            try
            {
                var workList = sender as ListBox;
                // A double-click with no selected item does nothing.
                if (workList.SelectedItem != null)
                {
                    WorkItemService.NavigateToWorkItem((WorkItem)workList.SelectedItem);
                }
            }
            catch (InvalidOperationException exc)
            {
                MessageWindow.Show(
                    Strings.ReviewControl_UnableOpenWorkItem, MessageIconType.Warning, exc.Message);
            }
        }

        #endregion Methods 
    }
}
