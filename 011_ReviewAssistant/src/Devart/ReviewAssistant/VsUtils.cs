using Devart.Common;
using Devart.ReviewAssistant.Common;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.IO;
using System.Security.Policy;

namespace Devart.ReviewAssistant
{
  /// <summary>
  /// Util class.
  /// </summary>
  public static class VsUtils
  {
    /// <summary>Is executing from Supported IDE.</summary>
    private static bool? _isSupportedIDE;

    /// <summary>When Supported IDE returns true, in next case false</summary>
    public static bool IsSupportedIDE
    {
      get
      {
        if (!VsUtils._isSupportedIDE.HasValue)
        {
          bool flag = true;
          string strA = Environment.GetCommandLineArgs()[0];
          if (!string.IsNullOrEmpty(strA))
          {
            strA = Path.GetFileName(strA);
            if (!string.Equals(strA, ReservedStrings.DevEnvExeName, StringComparison.OrdinalIgnoreCase))
              flag = false;
          }
          VsUtils._isSupportedIDE = new bool?(flag);
        }
        return VsUtils._isSupportedIDE.Value;
      }
    }

    /// <summary>
    /// Determines whether the specified command line option is set.
    /// </summary>
    /// <param name="svcProvider">The SVC provider.</param>
    /// <param name="paramName">Name of the param.</param>
    /// <returns>
    ///   <c>true</c> if the specified identifier is set; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsCommandLineOptionSet(IServiceProvider svcProvider, string paramName)
    {
      int pfPresent = 0;
      string pbstrOptionValue = (string) null;
      ((IVsAppCommandLine) svcProvider.GetService(typeof (SVsAppCommandLine))).GetOption(paramName, out pfPresent, out pbstrOptionValue);
      return pfPresent != 0;
    }

    /// <summary>
    /// Determines whether [is hidden mode] [the specified SVC provider].
    /// </summary>
    /// <param name="svcProvider">The SVC provider.</param>
    /// <returns>
    ///   <c>true</c> if [is hidden mode] [the specified SVC provider]; otherwise, <c>false</c>.
    /// </returns>
    public static bool IsHiddenMode(IServiceProvider svcProvider)
    {
      try
      {
        if (VsUtils.IsCommandLineOptionSet(svcProvider, "hidden"))
          return true;
      }
      catch
      {
        foreach (string commandLineArg in Environment.GetCommandLineArgs())
        {
          if (!string.IsNullOrEmpty(commandLineArg) && (commandLineArg[0] == '-' || commandLineArg[0] == '/') && string.Equals(commandLineArg.Substring(1), "hidden", StringComparison.InvariantCultureIgnoreCase))
            return true;
        }
      }
      IVsShell service = svcProvider.GetService(typeof (SVsShell)) as IVsShell;
      object pvar = (object) null;
      return ErrorHandler.Succeeded(service.GetProperty(-9022, out pvar)) && (bool) pvar;
    }

    /// <summary>Gets the vs settings registry key.</summary>
    /// <returns></returns>
    public static string GetVsSettingsRegistryKey()
    {
      int vsVersion = VsDocumentUtils.GetVSVersion();
      string vsRegistryKey = "Software\\Microsoft\\VisualStudio\\" + vsVersion.ToString() + "\\TextManager\\Editor List\\";
      if (vsVersion == 15)
      {
        string currentVsInstanceId = VsInstance.GetCurrentVsInstanceId();
        if (string.IsNullOrEmpty(currentVsInstanceId))
          return (string) null;
        vsRegistryKey = vsRegistryKey + "_VsInst:" + currentVsInstanceId;
      }
      return vsRegistryKey;
    }
  }
}
