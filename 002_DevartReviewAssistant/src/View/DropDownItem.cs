/*
 * A menu entry whose text, alternative text, command and visibility are dependency properties; a
 * change to any of them raises Changed so listeners can refresh. It also tracks whether its
 * command can run. When the command is replaced, it moves its CanExecuteChanged subscription from
 * the old command to the new one and recomputes isEnabled, raising Changed again only when that
 * value flips. Execute runs the command with a null parameter.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Devart.ReviewAssistant.View
{
  /// <summary>
  /// Represents a single menu item in a MenuButton.
  /// </summary>
  public class DropDownItem : FrameworkElement, IDropDownItem
  {
    /// <summary>
    /// Replacing the command can raise this twice: once from OnCanExecuteChanged if the enabled
    /// state flips, and once from OnPropertyChanged.
    /// </summary>
    public event EventHandler Changed;


    #region Dependency Properties
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string), typeof(DropDownItem),
            new PropertyMetadata(null, OnPropertyChanged));

    public static readonly DependencyProperty AlternativeTextProperty =
        DependencyProperty.Register("AlternativeText", typeof(string), typeof(DropDownItem),
            new PropertyMetadata(null, OnPropertyChanged));

    public static readonly DependencyProperty CommandProperty =
        DependencyProperty.Register("Command", typeof(ICommand), typeof(DropDownItem),
            new PropertyMetadata(null, OnPropertyChanged));

    public static readonly DependencyProperty IsItemVisibleProperty =
        DependencyProperty.Register("IsItemVisible", typeof(bool), typeof(DropDownItem), new PropertyMetadata(true, OnPropertyChanged));
    #endregion


    #region Fields
    /// <summary>
    /// Caches Command.CanExecute(null). It starts false, so an item with no command reports
    /// disabled.
    /// </summary>
    bool isEnabled;
    #endregion

    #region IDropDownItem Implementation
    /// <summary>
    /// Implemented explicitly so it doesn't clash with UIElement.IsEnabled, and it returns the
    /// cached command state.
    /// </summary>
    bool IDropDownItem.IsEnabled
    {
      get { return isEnabled; }
    }

    /// <summary>
    /// Reports IsItemVisible rather than the element's own visibility.
    /// </summary>
    bool IDropDownItem.IsVisible
    {
      get { return IsItemVisible; }
    }
    #endregion

    /// <summary>
    /// The main text of this menu item.
    /// </summary>
    public string Text
    {
      get { return (string)GetValue(TextProperty); }
      set { SetValue(TextProperty, value); }
    }

    /// <summary>
    /// The alternative text of this menu item, which appears next to the main test.
    /// </summary>
    public string AlternativeText
    {
      get { return (string)GetValue(AlternativeTextProperty); }
      set { SetValue(AlternativeTextProperty, value); }
    }

    /// <summary>
    /// The command associated with clicking this menu item.
    /// </summary>
    public ICommand Command
    {
      get { return (ICommand)GetValue(CommandProperty); }
      set { SetValue(CommandProperty, value); }
    }

    /// <summary>
    /// Determines whether the item is visible.
    /// </summary>
    public bool IsItemVisible
    {
      get { return (bool)GetValue(IsItemVisibleProperty); }
      set { SetValue(IsItemVisibleProperty, value); }
    }


    /// <summary>
    /// Passes null, the same parameter used for CanExecute. Nothing here checks CanExecute before
    /// running the command.
    /// </summary>
    public void Execute()
    {
      if (Command != null)
        Command.Execute(null);
    }


    #region Routed Event listeners
    private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      DropDownItem item = d as DropDownItem;
      if (item != null)
      {
        // Only a command change needs its event subscription moved; every property change still
        // raises Changed below.
        if (e.Property == CommandProperty)
        {
          ICommand oldCommand = e.OldValue as ICommand;
          ICommand newCommand = e.NewValue as ICommand;
          item.OnCommandChanged(oldCommand, newCommand);
        }

        item.OnChanged();
      }
    }

    private void OnCommandChanged(ICommand oldCommand, ICommand newCommand)
    {
      // Detaching from the old command first stops a replaced command from changing this item's
      // state.
      if (oldCommand != null)
        oldCommand.CanExecuteChanged -= OnCommandCanExecuteChanged;

      if (newCommand != null)
        newCommand.CanExecuteChanged += OnCommandCanExecuteChanged;

      OnCanExecuteChanged();
    }

    private void OnCanExecuteChanged()
    {
      bool val = Command != null && Command.CanExecute(null);

      // Changed is raised only when the enabled state actually flips, so repeated
      // CanExecuteChanged events with the same result stay silent.
      if (val != isEnabled)
      {
        isEnabled = val;
        OnChanged();
      }
    }

    private void OnCommandCanExecuteChanged(object source, EventArgs e)
    {
      OnCanExecuteChanged();
    }

    private void OnChanged()
    {
      if (Changed != null)
        Changed(this, System.EventArgs.Empty);
    }
    #endregion
  }
}
