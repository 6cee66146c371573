/*
 * The other part of ColorThemeWatcher: the text manager's connection point for IVsTextManagerEvents,
 * which Advise() subscribes to so that a change of the editor's colors re-reads the background color.
 */
using System;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.TextManager.Interop;

internal sealed partial class ColorThemeWatcher {
  private static IConnectionPoint GetTextManagerConnectionPoint() {
    IConnectionPointContainer container = ServiceProvider.GlobalProvider.GetService(typeof(SVsTextManager)) as IConnectionPointContainer;
    if (container == null)
      return null;
    Guid eventsGuid = typeof(IVsTextManagerEvents).GUID;
    IConnectionPoint connectionPoint;
    container.FindConnectionPoint(ref eventsGuid, out connectionPoint);
    return connectionPoint;
  }
}//class
