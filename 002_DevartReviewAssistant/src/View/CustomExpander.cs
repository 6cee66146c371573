/*
 * Expander control built in code. A dock panel holds a collapse-button column and a stack of
 * header, body and footer parts, and each visual dependency property feeds UpdateVisualState,
 * which shows or hides the parts and places the supplied content in them. Toggling goes through
 * SwitchExpand, whether from the button or from a descendant marked with the attached IsClickable
 * property, and a bound CollapseCommand may veto collapsing. Changes to IsExpanded raise
 * IsExpandedChanging from the coerce callback, before the new value is stored. The IsClickable
 * handlers keep the saved cursor and the pressed-button flag in static fields shared by every
 * element and every expander.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Devart.ReviewAssistant.View
{
  public class CustomExpander : DisposableControl
  {
    private StackPanel collapseButtonPanel;
    private StackPanel innerPanel;
    private StackPanel headerPanel;
    private StackPanel bodyPanel;
    private StackPanel footerPanel;
    private ImageButton btnExpand;

    public CustomExpander()
    {
      // Merging the common styles into this control's resources lets content placed in the parts
      // resolve them.
      this.Resources.MergedDictionaries.Add(ResourceHelper.CommonStyles);
      collapseButtonPanel = new StackPanel();

      innerPanel = new StackPanel();
      // A transparent rather than null background makes the whole header and footer area
      // hit-testable, so mouse events fire over the full strip and not only over drawn content.
      this.headerPanel = new StackPanel { Background = Brushes.Transparent };
      this.bodyPanel = new StackPanel();
      this.footerPanel = new StackPanel { Background = Brushes.Transparent };
      this.btnExpand = new ImageButton()
      {
        Margin = new Thickness(0, 4, 1, 0),
        Width = 16,
        Height = 16,
        Style = ResourceHelper.CommonStyles["ExpanderButton"] as Style
      };

      collapseButtonPanel.Children.Add(this.btnExpand);

      innerPanel.Children.Add(this.headerPanel);
      innerPanel.Children.Add(this.bodyPanel);
      innerPanel.Children.Add(this.footerPanel);

      // Added first, the button panel docks to the left by default; the inner panel, added last,
      // fills the rest.
      DockPanel dockPanel = new DockPanel();
      dockPanel.Children.Add(collapseButtonPanel);
      dockPanel.Children.Add(innerPanel);

      this.Content = dockPanel;

      this.btnExpand.Click += new RoutedEventHandler(Expand_Click);
    }

    #region Зависимые свойства

    /// <summary>
    /// Body, Header, Footer, DontHideHeader, IsExpanded and CollapseButtonVisibility share
    /// OnPropertyChanged, so a change to any of them redraws all parts.
    /// </summary>
    public static readonly DependencyProperty BodyProperty =
        DependencyProperty.Register("Body", typeof(object), typeof(CustomExpander),
            new UIPropertyMetadata(null, OnPropertyChanged));

    /// <summary>
    /// No change callback: the command is read only when SwitchExpand collapses.
    /// </summary>
    public static readonly DependencyProperty CollapseCommandProperty =
        DependencyProperty.Register("CollapseCommand", typeof(ICommand), typeof(CustomExpander));

    public static readonly DependencyProperty DontHideHeaderProperty =
        DependencyProperty.Register("DontHideHeader", typeof(bool), typeof(CustomExpander),
            new UIPropertyMetadata(false, OnPropertyChanged));

    /// <summary>
    /// Direct routing, so only handlers on this expander hear it; the arguments carry the old and
    /// new value but offer no way to cancel.
    /// </summary>
    public static readonly RoutedEvent IsExpandedChangingEvent =
        EventManager.RegisterRoutedEvent("IsExpandedChanging", RoutingStrategy.Direct, typeof(RoutedPropertyChangedEventHandler<bool>), typeof(CustomExpander));

    /// <summary>
    /// Binds two-way by default so a bound view-model flag follows clicks; CoerceIsExpanded serves
    /// to raise IsExpandedChanging.
    /// </summary>
    public static readonly DependencyProperty IsExpandedProperty =
        DependencyProperty.Register("IsExpanded", typeof(bool), typeof(CustomExpander),
            new FrameworkPropertyMetadata(false,
            FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnPropertyChanged,
            CoerceIsExpanded));

    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register("Header", typeof(object), typeof(CustomExpander),
            new UIPropertyMetadata(null, OnPropertyChanged));

    public static readonly DependencyProperty FooterProperty =
        DependencyProperty.Register("Footer", typeof(object), typeof(CustomExpander),
            new UIPropertyMetadata(null, OnPropertyChanged));

    public static readonly DependencyProperty CollapseButtonVisibilityProperty =
        DependencyProperty.Register("CollapseButtonVisibility", typeof(Visibility), typeof(CustomExpander),
          new PropertyMetadata(Visibility.Visible, OnPropertyChanged));

    /// <summary>
    /// When false, a clickable element only expands; once expanded it no longer toggles or shows
    /// the hand cursor.
    /// </summary>
    public static readonly DependencyProperty IsTwoWayClickableProperty =
        DependencyProperty.Register("IsTwoWayClickable", typeof(bool), typeof(CustomExpander),
            new UIPropertyMetadata(true));

    /// <summary>
    /// Attached property for elements inside an expander; setting it true hooks the four mouse
    /// handlers, setting it false unhooks them.
    /// </summary>
    public static readonly DependencyProperty IsClickableProperty =
        DependencyProperty.RegisterAttached("IsClickable", typeof(bool), typeof(CustomExpander)
            , new FrameworkPropertyMetadata(false, IsClickablePropertyChanged));

    #endregion

    #region IsClickable

    /// <summary>
    /// Single static slot for the cursor replaced by the hand cursor, shared across all clickable
    /// elements.
    /// </summary>
    public static Cursor oldCursor = null;
    /// <summary>
    /// Set by a press on any clickable element and consumed by the next release, so a click counts
    /// only when the mouse does not leave in between.
    /// </summary>
    private static bool isMouseDown = false;

    public static void IsClickablePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      FrameworkElement element = sender as FrameworkElement;

      if (element == null)
      {
        // The mouse handlers need a FrameworkElement, so other targets are rejected.
        throw new ArgumentException("CustomExpander used in invalid control.", "sender");
      }
      if ((bool)e.NewValue)
      {
        AttachEvents(element);
      }
      else
      {
        DeAttachEvents(element);
      }
    }

    public static void SetIsClickable(UIElement element, bool value)
    {
      element.SetValue(IsClickableProperty, value);
    }

    public static bool GetIsClickable(UIElement element)
    {
      return (bool)element.GetValue(IsClickableProperty);
    }

    private static void AttachEvents(FrameworkElement element)
    {
      element.MouseLeftButtonDown += IsClickable_MouseLeftButtonDown;
      element.MouseLeftButtonUp += IsClickable_MouseLeftButtonUp;
      element.MouseEnter += IsClickable_MouseEnter;
      element.MouseLeave += IsClickable_MouseLeave;
    }

    private static void DeAttachEvents(FrameworkElement element)
    {
      element.MouseLeftButtonDown -= IsClickable_MouseLeftButtonDown;
      element.MouseLeftButtonUp -= IsClickable_MouseLeftButtonUp;
      element.MouseEnter -= IsClickable_MouseEnter;
      element.MouseLeave -= IsClickable_MouseLeave;
    }

    private static void IsClickable_MouseLeave(object sender, MouseEventArgs e)
    {
      RestoreCursor(sender);
      isMouseDown = false; // Если курсор вышел за границы
    }

    private static void RestoreCursor(object sender)
    {
      FrameworkElement element = sender as FrameworkElement;

      if (element != null)
      {
        // Restores the cursor saved on enter and empties the slot.
        element.Cursor = oldCursor;
        oldCursor = null;
      }
    }

    private static void IsClickable_MouseEnter(object sender, MouseEventArgs e)
    {
      // The nearest CustomExpander ancestor decides; an element outside any expander gets no hand
      // cursor.
      CustomExpander expander = VisualTreeHelperEx.FindAncestor<CustomExpander>(sender as DependencyObject);
      FrameworkElement element = sender as FrameworkElement;

      if (element != null && expander != null)
      {
        // Hand cursor only when a click would act: the expander toggles both ways or is collapsed.
        if (expander.IsTwoWayClickable || !expander.IsExpanded)
        {
          oldCursor = element.Cursor;
          element.Cursor = Cursors.Hand;
        }
      }
    }

    private static void IsClickable_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      isMouseDown = true;
    }

    private static void IsClickable_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (isMouseDown)
      {
        isMouseDown = false;
        // Toggles the nearest enclosing expander, so with nested expanders the inner one responds.
        CustomExpander expander = VisualTreeHelperEx.FindAncestor<CustomExpander>(sender as DependencyObject);

        if (expander != null)
        {
          if (expander.IsTwoWayClickable || !expander.IsExpanded)
          {
            expander.SwitchExpand();
            // A one-way expander that has just opened is no longer clickable, so the hand cursor
            // is taken back at once.
            if (!expander.IsTwoWayClickable && expander.IsExpanded)
            {
              RestoreCursor(sender);
            }

            // Marking the release handled stops it bubbling, so clickable elements further up do
            // not toggle their own expanders too.
            e.Handled = true;
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// Works as a pre-change hook rather than a coercion: newValue is returned unchanged, and
    /// IsExpandedChanging is raised only when it differs from the current value, e.g. true arriving
    /// while collapsed.
    /// </summary>
    private static object CoerceIsExpanded(DependencyObject sender, object newValue)
    {
      CustomExpander expander = sender as CustomExpander;
      if (expander != null)
      {
        if ((bool)newValue != expander.IsExpanded)
        {
          expander.OnIsExpandedChanging(expander.IsExpanded, (bool)newValue);
        }
      }
      return newValue;
    }

    private static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      ((CustomExpander)d).UpdateVisualState();
    }

    public event RoutedPropertyChangedEventHandler<bool> IsExpandedChanging
    {
      add { this.AddHandler(IsExpandedChangingEvent, value); }
      remove { this.RemoveHandler(IsExpandedChangingEvent, value); }
    }

    public object Body
    {
      get { return this.GetValue(BodyProperty); }
      set { this.SetValue(BodyProperty, value); }
    }

    public ICommand CollapseCommand
    {
      get { return (ICommand)this.GetValue(CollapseCommandProperty); }
      set { this.SetValue(CollapseCommandProperty, value); }
    }

    public bool DontHideHeader
    {
      get { return (bool)this.GetValue(DontHideHeaderProperty); }
      set { this.SetValue(DontHideHeaderProperty, value); }
    }

    public bool IsExpanded
    {
      get { return (bool)this.GetValue(IsExpandedProperty); }
      set { this.SetValue(IsExpandedProperty, value); }
    }

    public object Header
    {
      get { return this.GetValue(HeaderProperty); }
      set { this.SetValue(HeaderProperty, value); }
    }

    public object Footer
    {
      get { return this.GetValue(FooterProperty); }
      set { this.SetValue(FooterProperty, value); }
    }

    public Visibility CollapseButtonVisibility
    {
      get { return (Visibility)this.GetValue(CollapseButtonVisibilityProperty); }
      set { this.SetValue(CollapseButtonVisibilityProperty, value); }
    }

    public bool IsTwoWayClickable
    {
      get { return (bool)this.GetValue(IsTwoWayClickableProperty); }
      set { this.SetValue(IsTwoWayClickableProperty, value); }
    }

    /// <summary>
    /// While expanded, an executable CollapseCommand receives a CancelEventArgs it can set Cancel
    /// on; a cancel falls through to the true assignment and leaves the expander open. With no
    /// command, or one that cannot execute, it collapses; while collapsed it always expands.
    /// </summary>
    public void SwitchExpand()
    {
      if (IsExpanded)
      {
        CancelEventArgs args = new CancelEventArgs(false);
        if (CollapseCommand != null && CollapseCommand.CanExecute(null))
        {
          CollapseCommand.Execute(args);
        }
        if (!args.Cancel)
        {
          IsExpanded = false;
          return;
        }
      }
      IsExpanded = true;
    }

    void OnIsExpandedChanging(bool oldValue, bool newValue)
    {
      RoutedPropertyChangedEventArgs<bool> args = new RoutedPropertyChangedEventArgs<bool>(oldValue, newValue, CustomExpander.IsExpandedChangingEvent);
      this.RaiseEvent(args);
    }

    private void Expand_Click(object sender, RoutedEventArgs e)
    {
      SwitchExpand();
    }

    /// <summary>
    /// Keeps at most one child, the given content, compared by reference so the same element is not
    /// re-added. Content that is not a UIElement, such as a plain string, counts as null and
    /// empties the part.
    /// </summary>
    private void UpdateOwnerPart(StackPanel owner, object item)
    {
      UIElement ui = item as UIElement;
      if ((owner.Children.Count > 0 ? owner.Children[0] : null) != ui)
      {
        if (ui == null)
        {
          owner.Children.Clear();
        }
        else
        {
          if (owner.Children.Count > 0)
          {
            // Replacing in place keeps the content at index 0 instead of adding a second child.
            owner.Children[0] = ui;
          }
          else
            owner.Children.Add(ui);
        }
      }
    }

    /// <summary>
    /// The footer is never hidden; the body shows only when expanded, and the header also shows
    /// when DontHideHeader is set.
    /// </summary>
    private void UpdateVisualState()
    {
      this.collapseButtonPanel.Visibility = CollapseButtonVisibility;
      this.bodyPanel.Visibility = this.IsExpanded ? Visibility.Visible : Visibility.Collapsed;
      this.headerPanel.Visibility = this.IsExpanded || DontHideHeader ? Visibility.Visible : Visibility.Collapsed;
      UpdateOwnerPart(this.headerPanel, Header);
      UpdateOwnerPart(this.bodyPanel, Body);
      UpdateOwnerPart(this.footerPanel, Footer);
    }
  }
}
