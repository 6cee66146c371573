/*
 * Written from its callers: the base of a tool window whose content is a TabControl (OptionsControl).
 * InitializeTabControl hands it the TabControl; ActivateTab (VsToolWindowManager, after
 * ShowOptionsAction) selects the tab whose page is a control of the given type; ActivateView
 * (OptionsViewModel.ActivateTabOnError) selects the tab that shows the given view model, either as
 * its page's DataContext or as an item of a list on that page.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Devart.ReviewAssistant.View
{
    public class TabbedToolWindowControl : ToolWindowControl
    {
        private TabControl tabControl;

        public TabbedToolWindowControl()
        {
        }

        protected void InitializeTabControl(TabControl control)
        {
            tabControl = control;
        }

        public void ActivateTab(Type controlType)
        {
            if (tabControl == null || controlType == null)
                return;
            foreach (object item in tabControl.Items)
            {
                var tab = item as TabItem;
                if (tab != null && ContainsControl(tab.Content, controlType))
                {
                    tabControl.SelectedItem = tab;
                    return;
                }
            }
        }

        public void ActivateView(ViewModelBase view)
        {
            if (tabControl == null || view == null)
                return;
            foreach (object item in tabControl.Items)
            {
                var tab = item as TabItem;
                if (tab != null && ShowsView(tab.Content, view))
                {
                    tabControl.SelectedItem = tab;
                    return;
                }
            }
        }

        private static bool ContainsControl(object element, Type controlType)
        {
            if (element == null)
                return false;
            if (controlType.IsInstanceOfType(element))
                return true;
            var dependencyObject = element as DependencyObject;
            if (dependencyObject == null)
                return false;
            foreach (object child in LogicalTreeHelper.GetChildren(dependencyObject))
            {
                if (ContainsControl(child, controlType))
                    return true;
            }
            return false;
        }

        private static bool ShowsView(object element, ViewModelBase view)
        {
            var frameworkElement = element as FrameworkElement;
            if (frameworkElement == null)
                return false;
            if (frameworkElement.DataContext == view)
                return true;
            var itemsControl = frameworkElement as ItemsControl;
            if (itemsControl != null && ((IList)itemsControl.Items).Contains(view))
                return true;
            foreach (object child in LogicalTreeHelper.GetChildren(frameworkElement))
            {
                if (ShowsView(child, view))
                    return true;
            }
            return false;
        }
    }
}
