using Devart.ReviewAssistant.Utils;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.Collections.Generic;
using System.Reflection;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
  /// <summary>
  /// <see cref="IToolWindowManager"/> implementation for visual studio.
  /// </summary>
  public class VsToolWindowManager : IToolWindowManager
  {
    /// <summary>
    /// Singleton instance.
    /// </summary>
    private static VsToolWindowManager _instance;

    /// <summary>
    /// Dictionary <see cref="System.Type"/> -> <see cref="System.Type"/> that contains relation between tool window content controls and tool windows.
    /// </summary>
    private System.Collections.Generic.Dictionary<Type, Type> _toolWindowTypesMap = new System.Collections.Generic.Dictionary<Type, Type>();

    private VsToolWindowManager()
    {
    }

    /// <summary>
    /// Returns singleton instance of <see cref="VsToolWindowManager"/> class.
    /// </summary>
    public static VsToolWindowManager Instance
    {
      get
      {
        VsToolWindowManager svsToolWindowManager = VsToolWindowManager._instance;
        if (svsToolWindowManager == null)
        {
          svsToolWindowManager = new VsToolWindowManager();
          VsToolWindowManager._instance = svsToolWindowManager;
        }
        return svsToolWindowManager;
      }
    }

    /// <summary>
    /// Shows a tool window.
    /// </summary>
    /// <param name="toolWindowType">Type of the tool window.</param>
    /// <param name="activationParams">The activation params.</param>
    public void ActivateToolWindow(ToolWindowType toolWindowType, WindowActivationParams activationParams)
    {
      this.ShowToolWindow(GetToolWindowType(toolWindowType), activationParams);
    }

    /// <summary>
    /// Shows a tool window.
    /// </summary>
    /// <param name="toolControlType">Type of the tool window content control.</param>
    /// <param name="activationParams">The activation params.</param>
    public void ActivateToolWindow(Type toolControlType, WindowActivationParams activationParams)
    {
      this.ShowToolWindow(this._toolWindowTypesMap[toolControlType], activationParams);
    }

    /// <summary>
    /// Registers the tool window.
    /// </summary>
    /// <param name="toolControlType">Type of the tool window content control.</param>
    /// <param name="toolWindowType">Type of the tool window</param>
    public void RegisterToolWindow(Type toolControlType, Type toolWindowType)
    {
      this._toolWindowTypesMap[toolControlType] = toolWindowType;
    }

    /// <summary>
    /// Shows a tool window.
    /// </summary>
    /// <param name="toolWindowType">Type of the tool window.</param>
    /// <param name="activationParams">The activation params.</param>
    private void ShowToolWindow(System.Type toolWindowType, WindowActivationParams activationParams)
    {
      Updater.CheckUpdate();
      IVsWindowFrame toolWindowFrame = VsDocumentUtils.GetToolWindowFrame(toolWindowType.GUID, true);
      if (toolWindowFrame == null)
      {
        throw new NotSupportedException(Devart.ReviewAssistant.Resources.Strings.CanNotCreateWindow);
      }
      try
      {
        toolWindowFrame.Show();
      }
      catch (Exception ex1)
      {
        try
        {
          toolWindowFrame.GetProperty(-3001, out object ppvar);
          VSSETFRAMEPOS[] ppos = new VSSETFRAMEPOS[1];
          toolWindowFrame.GetFramePos(ppos, out Guid relativeTo, out int x, out int y, out int width, out int height);
          object obj1 = toolWindowFrame;
          foreach (string name in new string[3]
          {
            "Frame",
            "Parent",
            "Control"
          })
          {
            PropertyInfo property = obj1.GetType().GetProperty(name);
            if (property == null)
            {
              break;
            }
            obj1 = property.GetValue(obj1, (object[]) null);
            if (obj1 == null)
            {
              break;
            }
          }
          string obj2 = obj1 as string ?? "Unknown";
          ex1 = new InvalidOperationException(string.Format("The window framework prevents you to show a window that isDockableobjects [{0}] under parent [visibleframes, docktab, left, top, width, height]=[{1},{2},{3},{4},{5},{6}] (internal error)", new object[] { obj2, ppos[0], relativeTo, x, y, width, height }), ex1);
          VsOperationFailedProvider.HandleException(ex1, "ActivateToolWindow." + toolWindowType.Name);
        }
        finally
        {
          toolWindowFrame.ShowNoActivate();
        }
      }
      TabWindowActivationParams tabActivationParams = activationParams as TabWindowActivationParams;
      if (tabActivationParams != null && tabActivationParams.TabPageControlType != null)
      {
        ToolWindowPane documentView = VsDocumentUtils.GetDocumentView<ToolWindowPane>(toolWindowFrame);
        if (documentView != null)
        {
          if (!(documentView.Content is TabbedToolWindowControl tabWindow))
            return;
          tabWindow.ActivateTab(tabActivationParams.TabPageControlType);
        }
      }
    }

    /// <summary>
    /// Gets the tool window type.
    /// </summary>
    /// <param name="toolWindowType">Type of the tool window.</param>
    /// <returns></returns>
    private Type GetToolWindowType(ToolWindowType toolWindowType)
    {
      switch (toolWindowType)
      {
        case ToolWindowType.Board:
          return typeof (BoardToolWindow);
        case ToolWindowType.Options:
          return typeof (OptionsToolWindow);
        case ToolWindowType.Reports:
          return typeof (ReportsToolWindow);
        default:
          return (System.Type) null;
      }
    }
  }
}
