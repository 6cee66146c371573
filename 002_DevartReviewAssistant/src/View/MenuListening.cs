/*
 * Tracks which menus flagged with the attached IsActive property are currently visible, so
 * HasOpenContextMenu can report whether any such menu is open. Turning the flag on for a MenuBase
 * records it if it is already visible and starts following its IsVisibleChanged. Turning the flag
 * off drops the menu and stops listening.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Devart.ReviewAssistant.View
{
  public static class MenuListening
  {
    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.RegisterAttached("IsActive", typeof(bool), typeof(MenuListening), new PropertyMetadata(false, OnIsActiveChanged));
    /// <summary>
    /// Static, so one set covers every flagged menu in the process. Duplicate adds are ignored, and
    /// a menu stays referenced here until it is hidden or its flag is cleared.
    /// </summary>
    static HashSet<MenuBase> openMenus = new HashSet<MenuBase>();

    public static bool GetIsActive(DependencyObject element)
    {
      return (bool)element.GetValue(IsActiveProperty);
    }

    public static void SetIsActive(DependencyObject element, bool value)
    {
      element.SetValue(IsActiveProperty, value);
    }

    public static bool HasOpenContextMenu()
    {
      return openMenus.Count > 0;
    }

    static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Objects that are not a MenuBase accept the property but are never tracked.
      var mb = d as MenuBase;
      if (mb != null)
      {
        if ((bool)e.NewValue)
        {
          if (mb.IsVisible)
            openMenus.Add(mb);
          mb.IsVisibleChanged += Control_IsVisibleChanged;
        }
        else
        {
          openMenus.Remove(mb);
          mb.IsVisibleChanged -= Control_IsVisibleChanged;
        }
      }
    }

    static void Control_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      var ctrl = sender as MenuBase;
      if (ctrl != null)
      {
        var visible = (bool)e.NewValue;
        if (visible)
          openMenus.Add(ctrl);
        else
          openMenus.Remove(ctrl);
      }
    }
  }
}
