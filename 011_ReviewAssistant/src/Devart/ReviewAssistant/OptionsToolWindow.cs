/*
 * Declares the options tool window: it passes its title, the Options type, a decoded resource
 * string and a factory that builds a fresh OptionsControl to ReviewAssistantToolWindow.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;
using Microsoft.VisualStudio.Shell;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
  [Guid("5c0a8096-0216-4116-858a-17792a4fdd92")]
  public class OptionsToolWindow : ReviewAssistantToolWindow
  {
    public OptionsToolWindow() : base(Strings.OptionsToolWindowTitle, Enumerators.Type.Options, ResourceStringLoader.DecodeString(-128138668), () => new OptionsControl())
    {
    }
  }
}
