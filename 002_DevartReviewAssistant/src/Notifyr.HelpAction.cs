/*
 * A help action that is always enabled and opens the product's help file through the HtmlHelp
 * native call.
 */
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.Contracts;
using System.IO;
using System.Runtime.InteropServices;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant
{
    public class HelpAction : ActionBase
    {
        public HelpAction()
        {

        }

        protected override bool GetEnabledInternal()
        {
            return true;
        }

        protected override bool PerformActionInternal(params object[] args)
        {
            // The help file name from ProductInfo is taken relative to the Review Assistant
            // install location.
            string sHelpFile = Path.Combine(InstallInfoHelper.ReviewAssistantInstallLocation, ProductInfo.Instance.HelpFile);
            // The desktop window handle is passed as the help window's owner. The call's result is
            // not checked, and the action always reports success.
            UnsafeNativeMethods.HtmlHelp(new HandleRef(null, UnsafeNativeMethods.GetDesktopWindow()), sHelpFile , 1, 0);
            return true;
        }
    }
}
