/*
 * Keeps the project list's selection in step with new and changed projects and with the saved
 * project filter. A project about to be added through ChangeContexts becomes the list's pending
 * selection. A model change selects the first changed project that was not removed. The filter
 * options select the filtered project the first time the control becomes visible, and again
 * whenever they change. Every route ends in SelectProject, which selects by id and scrolls the
 * selected row into view.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Devart.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant.View
{
  /// <summary>
  /// Interaction logic for ProjectsControl.xaml
  /// </summary>
  public partial class ProjectsControl : DisposableControl
  {
    public ProjectsControl()
    {
      InitializeComponent();
      ChangeContexts.Projects.ItemAdding += (sender, e) =>
        {
          // ItemAdding may carry no project; only a non-null one becomes the pending selection.
          if (e.Param != null)
            ProjectsListBox.SetPendingSelectionId(new GuidSelectableItemIdentifier(e.Param.Id));
        };

      Storage.Instance.Projects.Changed.AddHandler(this, OnModelChanged);

      IsVisibleChanged += OnIsVisibleChanged;

      ReviewAssistantOptions.Instance.FilterOptions.Changed.AddHandler(this, OnFilterOptionsChanged);
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      ReviewAssistantOptions.Instance.FilterOptions.Changed.RemoveHandler(this, OnFilterOptionsChanged);
    }

    private void OnFilterOptionsChanged(object sender, EventArgs e)
    {
      SelectProjectFilter();
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if ((bool)e.NewValue)
      {
        // Unsubscribing first makes this run once, on the first time the control is shown; later
        // changes arrive through the options Changed event.
        IsVisibleChanged -= OnIsVisibleChanged;
        SelectProjectFilter();
      }
    }

    private void SelectProjectFilter()
    {
      ProjectFilter projectFilter = ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter;
      // A Specified filter with an empty id has nothing to select, so the current selection stays.
      if (projectFilter.FilterType == ProjectFilterType.Specified && projectFilter.ProjectId != Guid.Empty)
      {
        SelectProject(projectFilter.ProjectId);
      }
    }

    private void OnModelChanged(object sender, ItemChangesEventArgs<Project> e)
    {
      if (e.Changes == null)
        return;

      // Only the first non-removed change is used; a batch made up only of removals leaves the
      // selection as it is.
      foreach (ItemChange<Project> change in e.Changes)
      {
        if (change.ChangeType != ItemChangeType.Removed)
        {
          SelectProject(change.Item.Id);
          return;
        }
      }
    }

    private void SelectProject(Guid projectId)
    {
      ProjectsListBox.SelectById(new GuidSelectableItemIdentifier(projectId));
      ProjectsListBox.ScrollIntoView(ProjectsListBox.SelectedItem);
    }

    private void FocusProjectNameCommand_Executed(object sender, RoutedEventArgs e)
    {
      // The textbox is looked up in the content view's name scope; if it is not found, or is not a
      // TextBox, nothing gets focus.
      var projectNameTextBox = ProjectContentView.FindName(/*projectNameTextBox*/global::StringResolver.GetString(1489270001)) as TextBox;
      if (projectNameTextBox != null)
        projectNameTextBox.Focus();
    }
  }
}
