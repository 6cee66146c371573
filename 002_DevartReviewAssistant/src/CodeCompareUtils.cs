/*
 * Asks the user, through message windows, how to proceed when the external compare tool is missing
 * or not running.
 */
using System.Windows;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
  public static class CodeCompareUtils
  {
    private static string codeCompareName = "Code Compare";

    /// <summary>
    /// Yes opens the tool's install page, No opens the options page on the version control and diff
    /// tool section, and Cancel does nothing.
    /// </summary>
    public static void AskInstallation()
    {
      MessageBoxResult result = MessageWindow.ShowPromptYesNoCancel(
        codeCompareName + " is not installed. Do you want to install it right now?", null, null, "Yes", "No");
      if (result == MessageBoxResult.Yes) {
        InstallCodeCompare();
      }
      else if (result == MessageBoxResult.No) {
        ActionsManager.Get<ShowOptionsAction>().Execute(new object[] { typeof(View.VCAndDiffToolControl) });
      }
    }

    /// <summary>
    /// Returns Default without asking once the user has opted out. Cancel returns Cancel and
    /// ignores the don't-ask-again box. Otherwise a ticked box turns the prompt off, Yes maps to
    /// StandaloneDiff, and any other answer maps to WorkingCopy.
    /// </summary>
    public static OpenRevisionsChoice AskLaunchStandaloneVersion()
    {
      var settings = Store.ReviewAssistantOptions.Instance.ConfirmnationOptions;
      if (!settings.AskCompareLaunchStandalone) {
        return OpenRevisionsChoice.Default;
      }

      bool doNotAskAgain;
      MessageBoxResult result = MessageWindow.ShowPromptYesNoCancel(codeCompareName + " is not currently launched. "
        + "Would you like to launch it and compare the queried revisions in the standalone mode?",
        null, out doNotAskAgain, null, "Launch standalone version", "");
      if (result == MessageBoxResult.Cancel) {
        return OpenRevisionsChoice.Cancel;
      }
      else if (doNotAskAgain) {
        settings.AskCompareLaunchStandalone = false;
      }
      if (result == MessageBoxResult.Yes) {
        return OpenRevisionsChoice.StandaloneDiff;
      }
      else {
        return OpenRevisionsChoice.WorkingCopy;
      }
    }


    private static void InstallCodeCompare()
    {
      MiscUtils.OpenLink("http://www.devart.com/codecompare/features.html");
    }
  }
}
