/*
 * Declares the reports tool window. Its content factory returns the shared
 * ReportsCore.ReportsControl instead of building a new control.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Microsoft.VisualStudio.Shell;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.Reports;

namespace Devart.ReviewAssistant
{
  [Guid("ef84cc43-919c-4c23-8a99-8d5172049d7d")]
  public sealed class ReportsToolWindow : ReviewAssistantToolWindow
  {
    public ReportsToolWindow() : base(Strings.ReportsToolWindowTitle, Enumerators.Type.Reports, ResourceStringLoader.DecodeString(-128137784), () => ReportsCore.ReportsControl)
    {
    }

    /// <summary>
    /// The result depends only on whether a ReportsCore dialog is open; perform is not consulted.
    /// </summary>
    protected override bool Cancel(bool perform)
    {
      return ReportsCore.IsDialogOpen();
    }
  }
}
