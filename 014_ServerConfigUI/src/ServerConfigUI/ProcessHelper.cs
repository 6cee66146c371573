/*
 * The parent process of a process, read from its basic information (ntdll), as the window's
 * SetWindowPosition needs it. Null when the parent can't be read or is no longer running.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ServerConfigUI
{
  internal static class ProcessHelper
  {
    [StructLayout(LayoutKind.Sequential)]
    private struct PROCESS_BASIC_INFORMATION
    {
      public IntPtr ExitStatus;
      public IntPtr PebBaseAddress;
      public IntPtr AffinityMask;
      public IntPtr BasePriority;
      public IntPtr UniqueProcessId;
      public IntPtr InheritedFromUniqueProcessId;
    }

    [DllImport("ntdll.dll")]
    private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
      ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);

    public static Process GetParentProcess(Process process)
    {
      PROCESS_BASIC_INFORMATION info = new PROCESS_BASIC_INFORMATION();
      int returnLength;
      // 0 is ProcessBasicInformation; a non-zero status is a failure.
      if (NtQueryInformationProcess(process.Handle, 0, ref info, Marshal.SizeOf(info), out returnLength) != 0)
        return null;
      try
      {
        return Process.GetProcessById(info.InheritedFromUniqueProcessId.ToInt32());
      }
      catch (ArgumentException)
      {
        // the parent has exited
        return null;
      }
    }
  }
}
