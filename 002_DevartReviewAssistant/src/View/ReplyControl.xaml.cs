/*
 * Shows a reply and adds an editor to its actions panel while the reply's view model is in editing
 * mode. On each DataContext change the control moves its PropertyChanged subscription from the old
 * ReplyViewModel to the new one and re-evaluates the editor. Every later model property change
 * re-evaluates it again, and Dispose drops the subscription.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Devart.ReviewAssistant.View
{
  /// <summary>
  /// Interaction logic for ReplyControl.xaml
  /// </summary>
  public partial class ReplyControl : EntityContentControl
  {
    public ReplyControl()
    {
      InitializeComponent();
      ContextMenuOpening += (s, e) =>
      {
        if (Model != null)
        {
          // Runs the model's OpeningMenuCommand with a null parameter each time the context menu
          // is about to open.
          Model.OpeningMenuCommand.Execute(null);
        }
      };

      DataContextChanged += (sender, e) =>
      {
        if (Model != null)
        {
          // Unhook the previous model before replacing it; otherwise the old model would keep
          // calling into this control.
          Model.PropertyChanged -= OnModelPropertyChanged;
        }
        
        Model = DataContext as ReplyViewModel;

        if (Model != null)
        {
          Model.PropertyChanged += OnModelPropertyChanged;
        }

        UpdateEditControl();
      };
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      if (Model != null)
      {
        Model.PropertyChanged -= OnModelPropertyChanged;
        Model = null;
      }
    }

    private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      UpdateEditControl();
    }

    private void UpdateEditControl()
    {
      // Any property change, not only IsEditing, lands here. Show and hide do nothing when the
      // editor is already in the requested state, so repeated calls are harmless.
      if (Model != null && Model.IsEditing)
      {
        ShowEditControl();
      }
      else
      {
        HideEditControl();
      }
    }

    private void ShowEditControl()
    {
      if (editControl == null)
      {
        editControl = new ReplyEditorControl();
        // The editor receives the DataContext that is current when it is created.
        editControl.DataContext = DataContext;
        ActionsPanel.Children.Add(editControl);
      }
    }

    private void HideEditControl()
    {
      if (editControl != null)
      {
        ActionsPanel.Children.Remove(editControl);
        editControl = null;
      }
    }

    private void EditButton_Click(object sender, RoutedEventArgs e)
    {
      ShowEditControl();
      // The editor is created at once, even if IsEditing is still false, and is then focused.
      FocusHelper.Focus(editControl.ContentTextBlock);
    }

    private ReplyEditorControl editControl;

    private ReplyViewModel Model;
  }
}
