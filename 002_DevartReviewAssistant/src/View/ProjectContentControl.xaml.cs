/*
 * Code-behind for a DisposableControl whose content and behavior are declared in its XAML; the
 * constructor only loads that markup.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant.View
{
  public partial class ProjectContentControl : DisposableControl
  {
    public ProjectContentControl()
    {
      InitializeComponent();
    }
  }
}
