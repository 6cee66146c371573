/*
 * An action that is always enabled. Running it checks for updates, then shows the About dialog and
 * reports success.
 */
using System.Windows;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
    public class AboutAction : ActionBase
    {
        protected override bool GetEnabledInternal()
        {
            return true;
        }

        protected override bool PerformActionInternal(params object[] args)
        {
            Updater.CheckUpdate();
            DialogHelper.ShowDialog(new AboutDialog(), false);
            return true;
        }
    }
}
