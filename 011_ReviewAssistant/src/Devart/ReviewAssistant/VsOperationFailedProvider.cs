/*
 * Reports add-in failures. HandleException builds a plain-text report with environment, exception,
 * loaded-assembly, system and process sections. It appends the report to a per-product log in the
 * user app-data folder and shows it in an error window owned by the application's main window. If
 * the user confirms the window, the report and any text the user added are mailed; if mailing
 * fails, the user may save the report to a file and is sent to the contact page. A failure passed
 * with a caller is shown once per distinct caller, message and exception type, tracked in one
 * static list shared by every caller. The interface methods forward to the static ones, and the
 * window can ask for the host process to restart.
 */
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.View;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
namespace Devart.ReviewAssistant
{
  /// <summary>
  /// Holds no instance state, so interface callers and direct static callers share the same list of
  /// failures already shown.
  /// </summary>
  public class VsOperationFailedProvider : IOperationFailedProvider
  {
    /// <summary>
    /// Access right passed to OpenProcessToken; 8 is TOKEN_QUERY, which is enough to read token
    /// information.
    /// </summary>
    private const uint TokenQuery = 8u;

    /// <summary>
    /// A newline followed by 25 '=' characters, used as the boundary line between report sections.
    /// </summary>
    private static readonly string logSeparator;

    /// <summary>
    /// The separator, a newline, a fixed title line and a newline; each report section opens with
    /// this and then another separator.
    /// </summary>
    private static readonly string logPrefix;

    /// <summary>
    /// Failures already shown for a non-empty caller. Nothing here removes entries, so a key stays
    /// suppressed for the life of the process.
    /// </summary>
    private static List<OperationFailureKey> _seenExceptions;

    public VsOperationFailedProvider()
    {
    }

    static VsOperationFailedProvider()
    {
      VsOperationFailedProvider.logSeparator = Environment.NewLine + string.Empty.PadRight(25, '=');
      VsOperationFailedProvider.logPrefix = VsOperationFailedProvider.logSeparator + Environment.NewLine + $"Type exception info{Environment.NewLine}";
      VsOperationFailedProvider._seenExceptions = new List<OperationFailureKey>();
    }

    /// <summary>
    /// Writes only to the tracer and shows no UI; IsElevated uses it for its own errors.
    /// </summary>
    public static void TraceException(Exception exception)
    {
      Tracer.WriteException(exception);
    }

    /// <summary>
    /// With no caller there is no suppression, so the window appears on every call.
    /// </summary>
    public static void HandleException(Exception ex)
    {
      VsOperationFailedProvider.HandleException(ex, null);
    }

    public static void HandleException(ErrorInfo errorInfo)
    {
      VsOperationFailedProvider.HandleException(errorInfo.Exception, errorInfo.Caller);
    }

    public static void HandleException(Exception ex, string caller)
    {
      // Only calls that have a caller are suppressed. List.Contains compares through
      // OperationFailureKey's IEquatable Equals, so a repeat with the same caller, message and
      // type returns here before any logging or UI.
      if (!string.IsNullOrEmpty(caller))
      {
        OperationFailureKey item = new OperationFailureKey(caller, ex);
        if (VsOperationFailedProvider._seenExceptions.Contains(item))
        {
          return;
        }
        VsOperationFailedProvider._seenExceptions.Add(item);
      }
      ErrorReportWindow errorReportWindow = new ErrorReportWindow();
      errorReportWindow.Owner = Application.Current.MainWindow;
      string exceptionData = VsOperationFailedProvider.BuildExceptionData(ex);
      errorReportWindow.ErrorContent = exceptionData;
      // The log is appended before the dialog opens, so the report is kept even if the user
      // cancels; for example, product Name writes to ReportIssue(Name).log.
      File.AppendAllText(Path.Combine(ProductPaths.UserAppDataFolder, $"ReportIssue({ProductInfo.Instance.ProductName}).log"), exceptionData);
      bool? dialogResult = DialogHelper.ShowDialog(errorReportWindow, false);
      // Mail is tried only when the dialog returns true, and it sends the window's possibly edited
      // ErrorContent. If sending returns false, the whole flow runs again for the same exception
      // with no caller, rebuilding, logging and showing the report; this repeats until a send
      // succeeds or the user does not confirm.
      if (dialogResult.HasValue && dialogResult.Value && !VsOperationFailedProvider.SendMail(errorReportWindow.AddinitionalInfo, errorReportWindow.ErrorContent))
      {
        VsOperationFailedProvider.HandleException(ex);
      }
      // Read from this window's flag after any nested retries have returned.
      if (errorReportWindow.NeedRestart)
      {
        VsOperationFailedProvider.RestartApplication();
      }
    }

    void IOperationFailedProvider.TraceException(Exception ex)
    {
      VsOperationFailedProvider.TraceException(ex);
    }

    void IOperationFailedProvider.HandleException(Exception ex)
    {
      VsOperationFailedProvider.HandleException(ex);
    }

    void IOperationFailedProvider.HandleException(Exception ex, string caller)
    {
      VsOperationFailedProvider.HandleException(ex, caller);
    }

    /// <summary>
    /// Starts a new copy of the host with the same command line, then ends this process at once
    /// with exit code 0, skipping normal shutdown.
    /// </summary>
    private static void RestartApplication()
    {
      string commandLine = Environment.CommandLine;
      // For "C:\Apps\host.exe" /x, the closing quote is at index 17, so fileName is the quoted
      // path and arguments is " /x". An unquoted line is split just after its first space.
      int num = ((!commandLine.StartsWith('"'.ToString())) ? commandLine.IndexOf(' ') : commandLine.IndexOf('"', 1));
      string fileName = commandLine.Substring(0, num + 1);
      string arguments = commandLine.Substring(num + 1);
      Process.Start(fileName, arguments);
      UnsafeNativeMethods.TerminateProcess(UnsafeNativeMethods.GetCurrentProcess(), 0u);
    }

    /// <summary>
    /// Returns true when the mail is sent, or when the user chose to save and the contact page then
    /// opened. Returns false when the user declines to save, cancels the save dialog, or the page
    /// cannot be opened.
    /// </summary>
    private static bool SendMail(string addinitionalInfo, string content)
    {
      string text = content;
      string subject = string.Format(CultureInfo.CurrentCulture, "Add-In Problem Report [{0}]", ProductInfo.Instance.Email);
      string from = string.Format(CultureInfo.CurrentCulture, "{0}-mails-assistant@vendor.example", ProductInfo.Instance.CompanyName);
      string to = string.Format(CultureInfo.CurrentCulture, "support@vendor.example;{0}", ProductInfo.Instance.ProductName);
      if (!string.IsNullOrEmpty(addinitionalInfo))
      {
        // The user's text goes first, separated from the report by one blank line.
        text = text.Insert(0, string.Format(CultureInfo.CurrentCulture, "{0}{1}{2}", addinitionalInfo, Environment.NewLine, Environment.NewLine));
      }
      if (!Devart.Common.SendMail.Send(to, from, subject, text, null, IntPtr.Zero))
      {
        StringBuilder stringBuilder = new StringBuilder("Send Mail failed.");
        // The elevation line is added only when IsElevated returns a value; null leaves it out.
        bool? flag = IsElevated();
        if (flag.HasValue)
        {
          stringBuilder.Append("IsElevated: ");
          stringBuilder.Append(flag.Value ? "true" : "false");
          stringBuilder.Append(Environment.NewLine);
        }
        stringBuilder.Append(Environment.NewLine);
        stringBuilder.Append("Do you want to save report to file?");
        MessageBoxResult? flag2 = MessageBox.Show(stringBuilder.ToString(), "Cannot Send Mail", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
        if (flag2.HasValue && flag2.GetValueOrDefault() == MessageBoxResult.Yes)
        {
          SaveFileDialog saveFileDialog = new SaveFileDialog();
          saveFileDialog.FileName = "ProblemReport.txt";
          saveFileDialog.Filter = "Text Document (*.txt)|*.txt";
          saveFileDialog.FilterIndex = 1;
          saveFileDialog.Title = "Save as...";
          bool? flag3 = saveFileDialog.ShowDialog();
          if (flag3.HasValue && flag3.GetValueOrDefault())
          {
            try
            {
              StreamWriter streamWriter = new StreamWriter(saveFileDialog.FileName, append: false);
              try
              {
                streamWriter.Write(text);
              }
              finally
              {
                ((IDisposable)streamWriter)?.Dispose();
              }
            }
            catch (Exception ex)
            {
              // A failed save is reported, but the contact page is still opened afterwards.
              MessageWindow.Show(string.Format("Can not save file: {0}", saveFileDialog.FileName), MessageIconType.Error, ex.Message);
            }
            try
            {
              MiscUtils.OpenLink(ProductInfo.Instance.DevartContactPage);
              // Reaching this point counts as handled even if the save above failed.
              return true;
            }
            catch (Exception ex2)
            {
              MessageWindow.Show(string.Format("Can not open browser for url: {0}", ProductInfo.Instance.DevartContactPage), MessageIconType.Error, ex2.Message);
            }
          }
        }
        return false;
      }
      return true;
    }

    /// <summary>
    /// Reads TokenElevation from the current process token. Returns null when the OS major version
    /// is below 6, when the process handle is zero, when the token cannot be opened, or when the
    /// query fails or returns a size other than the struct's. Any exception is traced and also
    /// gives null.
    /// </summary>
    private static bool? IsElevated()
    {
      try
      {
        if (Environment.OSVersion.Version.Major < 6)
        {
          return null;
        }
        NativeMethods.TOKEN_ELEVATION structure = default(NativeMethods.TOKEN_ELEVATION);
        IntPtr currentProcess = UnsafeNativeMethods.GetCurrentProcess();
        if (currentProcess == IntPtr.Zero)
        {
          return null;
        }
        if (!UnsafeNativeMethods.OpenProcessToken(currentProcess, TokenQuery, out var TokenHandle))
        {
          return null;
        }
        try
        {
          structure.TokenIsElevated = 0u;
          uint ReturnLength = 0u;
          int num = Marshal.SizeOf(structure);
          IntPtr intPtr = Marshal.AllocHGlobal(num);
          try
          {
            Marshal.StructureToPtr(structure, intPtr, fDeleteOld: true);
            if (!UnsafeNativeMethods.GetTokenInformation(TokenHandle, NativeMethods.TOKEN_INFORMATION_CLASS.TokenElevation, intPtr, (uint)num, out ReturnLength) || num != (int)ReturnLength)
            {
              return null;
            }
            structure = (NativeMethods.TOKEN_ELEVATION)Marshal.PtrToStructure(intPtr, typeof(NativeMethods.TOKEN_ELEVATION));
          }
          finally
          {
            Marshal.FreeHGlobal(intPtr);
          }
          return structure.TokenIsElevated != 0;
        }
        finally
        {
          // Runs on every path after a successful open, including the early return inside.
          UnsafeNativeMethods.CloseHandle(TokenHandle);
        }
      }
      catch (Exception ex)
      {
        VsOperationFailedProvider.TraceException(ex);
      }
      return null;
    }

    /// <summary>
    /// Section order is fixed: environment, exception, assemblies, system, then the suffix. The
    /// exception, assembly and system sections each begin with a newline, the prefix and a
    /// separator.
    /// </summary>
    private static string BuildExceptionData(Exception exception)
    {
      StringBuilder stringBuilder = new StringBuilder();
      WriteEnvironmentData(stringBuilder);
      WriteExceptionInfo(stringBuilder, exception);
      WriteAssemblyData(stringBuilder);
      WriteSystemData(stringBuilder);
      WriteSuffixData(stringBuilder);
      return stringBuilder.ToString();
    }

    private static void WriteEnvironmentData(StringBuilder sb)
    {
      // Called from BuildExceptionData in this class, so this is normally this class's own
      // assembly.
      Assembly callingAssembly = Assembly.GetCallingAssembly();
      string moduleName = Process.GetCurrentProcess().MainModule.ModuleName;
      string productVersion = "3.6.1020.0";
      // The prefix is trimmed so the report starts with the '=' line rather than a blank line;
      // another separator then closes the header.
      sb.AppendFormat("{0}{1}", VsOperationFailedProvider.logPrefix.TrimStart(), VsOperationFailedProvider.logSeparator + Environment.NewLine);
      if (!string.IsNullOrEmpty(moduleName))
      {
        sb.Append("MainModule: " + moduleName + Environment.NewLine);
      }
      if (!string.IsNullOrEmpty(productVersion))
      {
        sb.Append("ProductVersion: " + productVersion + Environment.NewLine);
      }
      sb.Append("VersionInfo: ");
      sb.Append(callingAssembly.FullName);
      sb.Append(Environment.NewLine);
      sb.Append(callingAssembly.Location);
      sb.Append(" GAC: ");
      sb.Append(callingAssembly.GlobalAssemblyCache.ToString());
      sb.Append(Environment.NewLine);
      sb.Append("CLR ");
      sb.Append(Environment.Version);
    }

    private static void WriteExceptionInfo(StringBuilder sb, Exception exception)
    {
      sb.AppendFormat("{0}{1}{2}", Environment.NewLine, VsOperationFailedProvider.logPrefix, VsOperationFailedProvider.logSeparator);
      ExceptionInfoGenerator.GenerateExceptionInfo(sb, exception);
    }

    private static void WriteAssemblyData(StringBuilder sb)
    {
      sb.AppendFormat("{0}{1}{2}", Environment.NewLine, VsOperationFailedProvider.logPrefix, VsOperationFailedProvider.logSeparator);
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        AssemblyName name = assembly.GetName();
        sb.AppendFormat("Assembly: {0} , version: {1}, location: {2}{3}", name.FullName, name.Version, name.CodeBase.Replace("file:///", string.Empty), Environment.NewLine);
      }
    }

    private static void WriteSystemData(StringBuilder sb)
    {
      sb.AppendFormat("{0}{1}{2}", Environment.NewLine, VsOperationFailedProvider.logPrefix, VsOperationFailedProvider.logSeparator);
      WriteSystemInfo(sb);
      sb.Append(Environment.NewLine);
      RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System");
      if (registryKey != null)
      {
        sb.Append("SystemBios: " + registryKey.GetValue("SystemBiosVersion")?.ToString() + Environment.NewLine);
        registryKey.Close();
      }
      sb.Append("OSVersion: " + Environment.OSVersion?.ToString() + Environment.NewLine);
      // UAC and elevation are reported only on OS major version 6 or later.
      if (Environment.OSVersion.Version.Major >= 6)
      {
        string text = "UAC OFF";
        registryKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\System");
        if (registryKey != null)
        {
          object value = registryKey.GetValue("EnableLUA");
          if (value != null)
          {
            // An EnableLUA value of "0" gives UAC OFF, "1" gives UAC ON, and anything else gives
            // Unknown. A missing key or value leaves UAC OFF.
            text = ((value.ToString() != "0") ? ((!(value.ToString() == "1")) ? "Unknown" : "UAC ON") : "UAC OFF");
          }
          registryKey.Close();
        }
        sb.Append("UAC state: " + text + Environment.NewLine);
        WriteElevationState(sb);
      }
    }

    /// <summary>
    /// Appends one line about the process token. It is an error message if the process handle, the
    /// token or the token query fails, or if the query returns a size other than an int; otherwise
    /// it is the text mapped from elevationType.
    /// </summary>
    private static void WriteElevationState(StringBuilder strBuilder)
    {
      IntPtr TokenHandle = IntPtr.Zero;
      Process currentProcess = Process.GetCurrentProcess();
      IntPtr processHandle;
      try
      {
        processHandle = currentProcess.Handle;
        if (processHandle == IntPtr.Zero)
        {
          throw new InvalidOperationException("Handle is not initialized.");
        }
      }
      catch (NotSupportedException ex)
      {
        strBuilder.AppendFormat("Token Information: {0}{1}", ex.Message, Environment.NewLine);
        return;
      }
      catch (InvalidOperationException ex2)
      {
        strBuilder.AppendFormat("Token Information: {0}{1}", ex2.Message, Environment.NewLine);
        return;
      }
      if (!UnsafeNativeMethods.OpenProcessToken(processHandle, TokenQuery, out TokenHandle))
      {
        strBuilder.AppendLine("Process token open failed");
        return;
      }
      NativeMethods.TOKEN_ELEVATION_TYPE elevationType = NativeMethods.TOKEN_ELEVATION_TYPE.Default;
      uint num = (uint)Marshal.SizeOf(typeof(int));
      uint ReturnLength = 0u;
      IntPtr intPtr = Marshal.AllocHGlobal((int)num);
      try
      {
        if (!UnsafeNativeMethods.GetTokenInformation(TokenHandle, NativeMethods.TOKEN_INFORMATION_CLASS.TokenElevationType, intPtr, num, out ReturnLength) || num != ReturnLength)
        {
          strBuilder.AppendLine("Process token information failed");
          return;
        }
        string text = "Not defined";
        // Full maps to "Default User", Limited maps to "Limited", and any other value maps to "Not
        // defined".
        if (elevationType == NativeMethods.TOKEN_ELEVATION_TYPE.Full)
        {
          text = "Default User";
        }
        else if (elevationType == NativeMethods.TOKEN_ELEVATION_TYPE.Limited)
        {
          text = "Limited";
        }
        strBuilder.AppendLine("Process Token State: " + text);
      }
      finally
      {
        Marshal.FreeHGlobal(intPtr);
      }
    }

    /// <summary>
    /// Appends the WOW64 flag, the processor architecture and count, one line per CPU from the
    /// registry, and total physical memory and available page-file size in MB.
    /// </summary>
    private static void WriteSystemInfo(StringBuilder sb)
    {
      Version version = Environment.OSVersion.Version;
      NativeMethods.SYSTEMINFO lpSystemInfo = default(NativeMethods.SYSTEMINFO);
      RegistryKey registryKey;
      // IsWow64Process is called only on OS version 5.1 or later. Under WOW64 the native system
      // info is read, so the architecture reflects the OS rather than the 32-bit view; otherwise
      // GetSystemInfo fills the struct.
      bool Wow64Process = version.Major > 5 || (version.Major == 5 && version.Minor >= 1);
      if (Wow64Process && UnsafeNativeMethods.IsWow64Process(Process.GetCurrentProcess().Handle, ref Wow64Process) && Wow64Process)
      {
        sb.Append("WOW64" + Environment.NewLine);
        UnsafeNativeMethods.GetNativeSystemInfo(ref lpSystemInfo);
      }
      if (!Wow64Process)
      {
        UnsafeNativeMethods.GetSystemInfo(ref lpSystemInfo);
      }
      string[] array = new string[11] { "x86", "MIPS", "Alpha", "PowerPC", "", "", "SHX", "ARM", "Itanium", "Alpha64", "MSIL" };
      sb.Append("Arch: ");
      // An in-range value indexes the table, so 0 gives x86 and 8 gives Itanium. 65535 prints
      // Unknown, and any other value is printed as a number.
      if (lpSystemInfo.wProcessorArchitecture >= 0 && lpSystemInfo.wProcessorArchitecture < array.Length)
      {
        sb.Append(array[lpSystemInfo.wProcessorArchitecture]);
      }
      else if (lpSystemInfo.wProcessorArchitecture == 65535)
      {
        sb.Append("Unknown");
      }
      else
      {
        sb.Append(lpSystemInfo.wProcessorArchitecture);
      }
      sb.AppendFormat(" , cores: {0}{1}", lpSystemInfo.dwNumberOfProcessors, Environment.NewLine);
      registryKey = Registry.LocalMachine.OpenSubKey("HARDWARE\\DESCRIPTION\\System\\CentralProcessor");
      if (registryKey != null)
      {
        int num = 0;
        RegistryKey registryKey2;
        while (true)
        {
          // Subkeys are named 0, 1, 2 and so on; the loop stops at the first number that is
          // missing.
          registryKey2 = registryKey.OpenSubKey(num.ToString());
          if (registryKey2 == null)
          {
            break;
          }
          sb.AppendFormat("CPU_{0}_{1} {2}", registryKey2.GetValue("VendorIdentifier"), registryKey2.GetValue("ProcessorNameString"), Environment.NewLine);
          registryKey2.Close();
          num++;
        }
        registryKey.Close();
      }
      sb.Append(Environment.NewLine);
      ulong num2 = 0uL;
      ulong num3 = 0uL;
      // Major version 5 and later use MEMORYSTATUSEX, whose dwLength must be set before the call;
      // older systems use MEMORYSTATUS. If GlobalMemoryStatusEx fails, both values stay 0.
      if (version.Major >= 5)
      {
        NativeMethods.MEMORYSTATUSEX lpBuffer = default(NativeMethods.MEMORYSTATUSEX);
        lpBuffer.dwLength = (uint)Marshal.SizeOf(lpBuffer);
        NativeMethods.MEMORYSTATUSEX lpBuffer2 = lpBuffer;
        if (UnsafeNativeMethods.GlobalMemoryStatusEx(ref lpBuffer2))
        {
          num2 = lpBuffer2.ullTotalPhys;
          num3 = lpBuffer2.ullAvailPageFile;
        }
      }
      else
      {
        NativeMethods.MEMORYSTATUS lpBuffer3 = default(NativeMethods.MEMORYSTATUS);
        UnsafeNativeMethods.GlobalMemoryStatus(ref lpBuffer3);
        num2 = lpBuffer3.dwTotalPhys;
        num3 = lpBuffer3.dwAvailPageFile;
      }
      // Shifting right by 20 divides by 1,048,576 and drops the remainder; for example, 8589934592
      // bytes prints 8192MB.
      sb.AppendFormat("Physical_Memory_Total: {0}MB", num2 >> 20);
      sb.Append(Environment.NewLine);
      sb.AppendFormat("Virtual_Memory_Available: {0}MB", num3 >> 20);
      sb.Append(Environment.NewLine);
    }

    /// <summary>
    /// Appends the count of processes that share this process's name, the current culture, the
    /// process start time and the current time. Both times use the invariant format.
    /// </summary>
    private static void WriteSuffixData(StringBuilder sb)
    {
      int num = 0;
      Process currentProcess = Process.GetCurrentProcess();
      try
      {
        Process[] processesByName = Process.GetProcessesByName(currentProcess.ProcessName);
        if (processesByName != null)
        {
          num = processesByName.Length;
        }
      }
      catch (InvalidOperationException)
      {
      }
      // Zero means the name lookup failed or found nothing, so the native enumeration is tried
      // next; any error from it is ignored.
      if (num == 0)
      {
        try
        {
          IList<Process> processes = GetProcesses();
          if (processes != null)
          {
            num = processes.Count;
          }
        }
        catch
        {
        }
      }
      sb.Append(Environment.NewLine);
      if (num != 0)
      {
        sb.Append("RunningProcessesCount: " + num);
      }
      else
      {
        sb.Append("RunningProcesses information is unavailable");
      }
      sb.Append(Environment.NewLine);
      sb.Append("CurrentCulture: " + CultureInfo.CurrentCulture.EnglishName);
      sb.Append(Environment.NewLine);
      sb.Append("StartTime: ");
      try
      {
        // StartTime can throw InvalidOperationException, and the report then says Unknown.
        sb.Append(currentProcess.StartTime.ToString(CultureInfo.InvariantCulture.DateTimeFormat));
      }
      catch (InvalidOperationException)
      {
        sb.Append("Unknown");
      }
      sb.Append(Environment.NewLine);
      sb.Append("CurrentTime: ");
      sb.Append(DateTime.Now.ToString(CultureInfo.InvariantCulture.DateTimeFormat));
    }

    /// <summary>
    /// Enumerates up to 500 process ids and wraps each one in a Process. It then keeps only those
    /// whose main module file name equals the entry assembly's name, ignoring case. Returns null if
    /// enumeration fails or no process remains.
    /// </summary>
    private static IList<Process> GetProcesses()
    {
      uint[] processIds = new uint[500];
      if (!UnsafeNativeMethods.EnumProcesses(processIds, 500 * sizeof(uint), out var BytesNeeded))
      {
        return null;
      }
      List<Process> list = new List<Process>();
      // EnumProcesses reports the bytes written, and dividing by 4 (the size of a uint) gives the
      // id count; for example, 480 bytes means 120 ids.
      BytesNeeded /= 4u;
      for (uint num = 0u; num < BytesNeeded; num++)
      {
        try
        {
          // Ids 0 and 1 are skipped; a Win32Exception for an id is traced and that id is left out.
          if (processIds[(int)num] > 1)
          {
            list.Add(Process.GetProcessById((int)processIds[(int)num]));
          }
        }
        catch (Win32Exception e)
        {
          Tracer.WriteException(e);
        }
      }
      string fileName = Path.GetFileName(Assembly.GetEntryAssembly().GetName().Name);
      // Walks backwards so that RemoveAt does not shift entries not yet visited. A process whose
      // main module cannot be read is traced and removed.
      for (int num2 = list.Count - 1; num2 >= 0; num2--)
      {
        try
        {
          string fileName2 = list[num2].MainModule.FileName;
          if (string.Compare(fileName, fileName2, StringComparison.InvariantCultureIgnoreCase) != 0)
          {
            list.RemoveAt(num2);
          }
        }
        catch (Win32Exception e2)
        {
          Tracer.WriteException(e2);
          list.RemoveAt(num2);
        }
      }
      if (list.Count == 0)
      {
        return null;
      }
      return list;
    }

    /// <summary>
    /// Identifies a reported failure by caller, exception message and exception type, with a null
    /// caller or message stored as empty. Equals and GetHashCode use the same three fields, so keys
    /// match by value.
    /// </summary>
    private sealed class OperationFailureKey : IEquatable<OperationFailureKey>
    {
      private readonly string _caller;

      private readonly string _message;

      private readonly Type _exceptionType;

      public OperationFailureKey(string caller, Exception exception)
      {
        _caller = caller ?? string.Empty;
        _message = exception.Message ?? string.Empty;
        _exceptionType = exception.GetType();
      }

      public override int GetHashCode()
      {
        return _caller.GetHashCode() ^ _message.GetHashCode() ^ _exceptionType.GetHashCode();
      }

      public bool Equals(OperationFailureKey other)
      {
        return _caller == other._caller && _message == other._message && _exceptionType == other._exceptionType;
      }
    }
  }
}
