/*
 * Forwards mouse-wheel messages that reach a WPF element's HwndSource to a non-public HwndSource
 * instance method found by reflection, but only while the active Visual Studio window's ObjectKind
 * matches a formatted tool-window GUID. Track finds or creates a helper for the element, and
 * TryHook attaches the Hook callback to the element's current source. Helpers live in a shared
 * static list and hold only weak references to the element and source. Hook drops its helper from
 * the list once either target has been collected.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Devart.ReviewAssistant
{
  public class MouseScrollHelper
  {
    /// <summary>
    /// Weak references, so a tracked helper never keeps the element or its window source alive.
    /// </summary>
    private readonly WeakReference uiElementReference;
    private readonly string toolWindowGuid;

    private WeakReference hwndSourceReference;

    private MouseScrollHelper(UIElement uiElement, string toolWindowGuid)
    {
      uiElementReference = new WeakReference(uiElement);
      // Formatted with a decoded resource string and later compared case-insensitively against the
      // active window's ObjectKind.
      this.toolWindowGuid = string.Format(ResourceStringLoader.DecodeString(-128138563), toolWindowGuid);
    }

    private static readonly System.Collections.Generic.List<MouseScrollHelper> helpers = new System.Collections.Generic.List<MouseScrollHelper>();
    /// <summary>
    /// Null when the method cannot be found by reflection; Track then returns at once and nothing
    /// is hooked.
    /// </summary>
    private static readonly MethodInfo scrollMethod = typeof(HwndSource).GetMethod(ResourceStringLoader.DecodeString(-128138577), BindingFlags.NonPublic | BindingFlags.Instance);

    public static void Track(UIElement uiElement, string toolWindowGuid)
    {
      if (scrollMethod == null)
        return;

      try
      {
        // Helpers are matched by reference equality with the live element, so calling Track again
        // re-hooks the element to whatever source it now has, and drops the helper if it has none.
        for (int i = 0; i < helpers.Count;i++)
        {
          MouseScrollHelper helper = helpers[i];
          if (helper.uiElementReference.IsAlive && helper.uiElementReference.Target == uiElement)
          {
            if (!helper.TryHook())
              StopTracking(helper);
            return;
          }
        }

        // A new helper is kept only if the element already belongs to an HwndSource; otherwise it
        // is discarded, and a later Track call must retry.
        MouseScrollHelper newHelper = new MouseScrollHelper(uiElement, toolWindowGuid);
        if (newHelper.TryHook())
          helpers.Add(newHelper);
      }
      catch
      {
      }
    }

    private static void StopTracking(MouseScrollHelper helper)
    {
      helpers.Remove(helper);
    }

    private bool TryHook()
    {
      if (!uiElementReference.IsAlive)
        return false;

      // Removing the hook from the previous source first stops the old window from forwarding, and
      // keeps the delegate from being registered twice on the same source.
      if (hwndSourceReference != null && hwndSourceReference.IsAlive)
        ((HwndSource)hwndSourceReference.Target).RemoveHook(Hook);

      HwndSource hwndSource = PresentationSource.FromVisual((Visual)uiElementReference.Target) as HwndSource;
      if (hwndSource == null)
        return false;

      hwndSource.AddHook(Hook);
      hwndSourceReference = new WeakReference(hwndSource);
      return true;
    }

    private IntPtr Hook(IntPtr hWnd, int message, IntPtr parameters, IntPtr lParam, ref bool isHandled)
    {

      try
      {
        if (message == 0x20A /*WM_MOUSEWHEEL*/)
        {
          if (hwndSourceReference.IsAlive)
          {
            if (uiElementReference.IsAlive)
            {
              // A failing ObjectKind read leaves the kind null, which never equals the formatted
              // GUID, so the message passes through untouched.
              EnvDTE.Window activeDocumentWindow = VsDocumentUtils.ActiveWindow;
              string activeDocumentKind = null;
              if (activeDocumentWindow != null)
              {
                try
                {
                  activeDocumentKind = activeDocumentWindow.ObjectKind;
                }
                catch (InvalidCastException) { }
              }
              if(string.Equals(toolWindowGuid, activeDocumentKind, StringComparison.InvariantCultureIgnoreCase))
              {
                // isHandled is boxed into the array, so any value the invoked method writes back
                // is not read; the message is marked handled regardless.
                object[] args = { hWnd, message, parameters, lParam, isHandled };
                IntPtr result = (IntPtr)scrollMethod.Invoke(hwndSourceReference.Target, args);
                isHandled = true;
                return result;
              }
            }
            else
            {
              ((HwndSource)hwndSourceReference.Target).RemoveHook(Hook);
              // The element has been collected, so the hook is removed from the still-live source
              // and the helper is forgotten.
              StopTracking(this);
            }
          }
          else
          {
            // The source is gone, so no RemoveHook call is possible; only the list entry is
            // removed.
            StopTracking(this);
          }
        }
      }
      catch
      {
      }
      // Zero, with isHandled unchanged, lets WPF process every non-wheel or non-matching message
      // normally.
      return IntPtr.Zero;
    }

  }
}
