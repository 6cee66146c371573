/*
 * Keeps the background of the highlight styles listed in TextHighlightBorderTag.StyleNames matched
 * to the background of one fonts-and-colors entry of the IDE. Advise subscribes once to shell
 * broadcast messages and to text manager events, reads the background color, and writes it to the
 * styles. Later theme, system color or preference notifications go through OnColorsChanged, which
 * reads the color again and writes the styles only when it changed. The isReadingColors and
 * isUpdatingColors flags make the handlers ignore notifications raised while this class reads or
 * writes the settings itself, so its own writes do not start another round.
 */
using System;
using System.Runtime.ExceptionServices;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;
using Devart.ReviewAssistant;

internal sealed partial class ColorThemeWatcher : IVsBroadcastMessageEvents, IVsTextManagerEvents {
  private const uint WM_SYSCOLORCHANGE = 0x0015;
  private const uint WM_THEMECHANGED = 0x031A;

  private uint broadcastCookie;
  private uint textManagerCookie;
  private bool isAdvised;
  /// <summary>
  /// True only while ReadBackgroundColor runs, so preference events raised by that read are
  /// ignored.
  /// </summary>
  private bool isReadingColors;
  /// <summary>
  /// True only while UpdateHighlightColors runs; both event handlers check it so writing the styles
  /// does not trigger another update.
  /// </summary>
  private bool isUpdatingColors;
  /// <summary>
  /// Last color read; holds this initial value until a read succeeds, and OnColorsChanged compares
  /// against it to detect a change.
  /// </summary>
  private uint backgroundColor = 0x00FFFFFF;

  public ColorThemeWatcher() {
  }

  void IVsTextManagerEvents.OnRegisterMarkerType(int iMarkerType) {
  }

  void IVsTextManagerEvents.OnRegisterView(IVsTextView pView) {
  }

  void IVsTextManagerEvents.OnUnregisterView(IVsTextView pView) {
  }

  void IVsTextManagerEvents.OnUserPreferencesChanged(VIEWPREFERENCES[] pViewPrefs, FRAMEPREFERENCES[] pFramePrefs, LANGPREFERENCES[] pLangPrefs, FONTCOLORPREFERENCES[] pColorPrefs) {
    if (!this.isReadingColors && !this.isUpdatingColors)
      OnColorsChanged();
  }

  int IVsBroadcastMessageEvents.OnBroadcastMessage(uint msg, IntPtr wParam, IntPtr lParam) {
    // Unlike the preference handler, this one ignores messages only during writes, not during
    // reads.
    if (!this.isUpdatingColors) {
      if (msg == WM_THEMECHANGED || msg == WM_SYSCOLORCHANGE)
        OnColorsChanged();
    }
    // Every message is answered with 0 (S_OK), whether or not it was handled.
    return 0;
  }

  internal void Advise() {
    // Repeated calls return here, so each subscription is made at most once.
    if (this.isAdvised)
      return;
    this.isAdvised = true;

    IVsShell shell = ServiceProvider.GlobalProvider.GetService(typeof(SVsShell)) as IVsShell;
    if (shell != null)
      shell.AdviseBroadcastMessages(this, out this.broadcastCookie);

    IConnectionPoint connectionPoint = GetTextManagerConnectionPoint();
    if (connectionPoint != null)
      connectionPoint.Advise(this, out this.textManagerCookie);

    // The color must be read before it is written, or the styles would get the initial value.
    ReadBackgroundColor();
    UpdateHighlightColors();
  }

  private void OnColorsChanged() {
    uint oldColor = this.backgroundColor;
    ReadBackgroundColor();
    if (this.backgroundColor != oldColor)
      UpdateHighlightColors();
  }

  [HandleProcessCorruptedStateExceptions]
  private void UpdateHighlightColors() {
    this.isUpdatingColors = true;
    try {
      EnvDTE.FontsAndColorsItems items = GetFontsAndColorsItems();
      if (items != null) {
        foreach (string styleName in TextHighlightBorderTag.StyleNames) {
          try {
            EnvDTE.ColorableItems item = items.Item(styleName);
            // Styles already at the current color are skipped, so an unchanged style is not
            // written again.
            if (item != null && item.Background != this.backgroundColor) {
              item.Background = this.backgroundColor;
              item.Foreground = 0x02000000;
            }
          }
          catch (Exception ex) {
            // The catch is per style, so one failing style does not stop the others from being
            // updated.
            VsOperationFailedProvider.HandleException(ex);
          }
        }
      }
    }
    finally {
      this.isUpdatingColors = false;
    }
  }

  [HandleProcessCorruptedStateExceptions]
  private void ReadBackgroundColor() {
    try {
      this.isReadingColors = true;
      try {
        EnvDTE.FontsAndColorsItems items = GetFontsAndColorsItems();
        if (items != null) {
          try {
            EnvDTE.ColorableItems item = items.Item(ResourceStringLoader.DecodeString(-128136620));
            if (item != null)
              this.backgroundColor = item.Background;
          }
          catch (Exception ex) {
            VsOperationFailedProvider.HandleException(ex);
          }
        }
      }
      finally {
        this.isReadingColors = false;
      }
    }
    catch (Exception ex) {
      // The outer catch only traces; the inner one handles failures of the lookup itself, and the
      // finally clears the flag in both cases.
      Tracer.WriteException(ex);
    }
  }

  private EnvDTE.FontsAndColorsItems GetFontsAndColorsItems() {
    // Returns null when the property is missing or its object is not a FontsAndColorsItems; both
    // callers then do nothing.
    EnvDTE.Property property = VsPropertyProvider.GetProperty(
      ResourceStringLoader.DecodeString(-128136635),
      ResourceStringLoader.DecodeString(-128136594),
      ResourceStringLoader.DecodeString(-128136673));
    if (property != null)
      return property.Object as EnvDTE.FontsAndColorsItems;
    return null;
  }
}//class
