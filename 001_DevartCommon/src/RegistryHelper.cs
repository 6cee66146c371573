/*
 * Reads and writes string values under the local machine and current user registry hives. The
 * local machine paths use direct advapi32 calls so that a caller can pick the 64-bit or the 32-bit
 * registry view through the WOW64 access flags; the current user helpers use the managed Registry
 * API. Every native path opens a key, works on it inside try, and closes the handle in finally.
 * Failures are reported through return values (empty string, false or null) rather than
 * exceptions, and the managed helpers swallow all exceptions.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace Devart.Common
{
  /// <summary>
  /// Helper class for working with registry
  /// </summary>
  static public class RegistryHelper
  {
    #region External DLL Methods
    [DllImport("advapi32.dll", EntryPoint = "RegCloseKey",
      SetLastError = true, CharSet = CharSet.Unicode)]
    static private extern int RegCloseKey(UIntPtr hKey);

    /// <summary>
    /// On entry lpcbName holds the name buffer size in characters; the call overwrites it with the
    /// length it wrote, so a caller looping over indexes has to restore it before each call.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "RegEnumKeyEx")]
    static private extern int RegEnumKeyEx(
            UIntPtr hKey,
            uint dwIndex,
            [Out] StringBuilder lpName,
            ref uint lpcbName,
            IntPtr reserved,
            IntPtr lpClass,
            IntPtr lpcbClass,
            out long lpftLastWriteTime);

    [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx",
      SetLastError = true, CharSet = CharSet.Unicode)]
    static private extern int RegOpenKeyEx(
        UIntPtr hKey,
        string lpSubKey,
        int ulOptions,
        int samDesired,
        out UIntPtr hkResult);

    /// <summary>
    /// lpcbData is in/out: it gives the buffer size on entry and receives the size of the data
    /// actually stored.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "RegQueryValueExW",
      SetLastError = true, CharSet = CharSet.Unicode)]
    static private extern int RegQueryValueEx(
       UIntPtr hKey,
       string lpValueName,
       int lpReserved,
       out uint lpType,
       StringBuilder lpData,
       ref uint lpcbData);

    /// <summary>
    /// cbData is a byte count, not a character count, and for a string it must include the
    /// terminating null.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "RegSetValueEx",
      SetLastError = true, CharSet = CharSet.Unicode)]
    static private extern UInt32 RegSetValueEx(
        UIntPtr hKey,
        string lpValueName,
        int Reserved,
        RegistryValueKind dwType,
        string lpData,
        UInt32 cbData);

    #endregion

    #region Private Methods

    /// <summary>
    /// Opens subKeyPath under hkey for reading in the view chosen by regOption, then queries
    /// valueName into a 4096-slot buffer. It returns String.Empty when the key cannot be opened or
    /// the query fails, so an absent value and an empty value look the same to callers.
    /// </summary>
    static string GetValue(UIntPtr hkey, string subKeyPath, string valueName, int regOption)
    {
      UIntPtr registryKey = UIntPtr.Zero;

      try
      {
        string result = String.Empty;
        // ReadKey is OR-ed with the WOW64 flag; passing 0 as regOption leaves the view to the
        // default for the calling process.
        if (RegOpenKeyEx(hkey, subKeyPath, 0, (int)RegistryRights.ReadKey | regOption, out registryKey) == 0)
        {
          uint type;
          StringBuilder stringBuilder = new StringBuilder(4096);
          uint buffLength = 4096;
          if (RegQueryValueEx(registryKey, valueName, 0, out type, stringBuilder, ref buffLength) == 0)
            result = stringBuilder.ToString();
        }

        return result;
      }
      finally
      {
        // The handle stays zero unless RegOpenKeyEx succeeded, so only a key that was actually
        // opened gets closed.
        if (registryKey != UIntPtr.Zero)
          RegCloseKey(registryKey);
      }
    }

    /// <summary>
    /// Always works under HKLM and needs write access there, opening the key with read and write
    /// rights in the chosen view. It returns true only when both the open and the write succeed,
    /// and it never creates a missing key.
    /// </summary>
    static bool SetValue(string subKeyName, string valueName, string value, int regOption)
    {
      UIntPtr registryKey = UIntPtr.Zero;
      bool result = false;
      try
      {
        if ((RegOpenKeyEx(HKLM, subKeyName, 0, (int)(RegistryRights.ReadKey | RegistryRights.WriteKey) | regOption, out registryKey)) == 0)
        {
          // Byte length of the UTF-16 string plus its null terminator: for "abc" this is (3 + 1) *
          // 2 = 8.
          if (RegSetValueEx(registryKey, valueName, 0, RegistryValueKind.String, value, (uint)((value.Length + 1) * 2)) == 0)
            result = true;
        }

        return result;
      }
      finally
      {
        if (registryKey != UIntPtr.Zero)
          RegCloseKey(registryKey);
      }
    }
    #endregion

    #region Public Methods

    /// <summary>
    /// Predefined root handles built from the constants at the end of the class; RegOpenKeyEx
    /// accepts them as parent keys.
    /// </summary>
    static readonly private UIntPtr HKCU = new UIntPtr(HKEY_CURRENT_USER_KEY);
    static readonly private UIntPtr HKLM = new UIntPtr(HKEY_LOCAL_MACHINE_KEY);

    /// <summary>
    /// Gets string value from HK 64 LM registry case 
    ///  for x86 x64 case is Registry64 or Registry32 x32-x64 whatever(Registry.LocalMachine64 doesn't exist)
    /// </summary>
    static public string GetHKLM64StringValue(string subKeyName, string valueName)
    {
      // Passing the 64-bit view flag lets a 32-bit process read the 64-bit hive; in a 64-bit
      // process it is the normal view.
      return GetValue(HKLM, subKeyName, valueName, REGSAM_WOW64_64KEY);
    }

    /// <summary>
    /// Gets string value from HKLM registry case.
    /// For x86 x64 case is Registry32 or Registry64 x32-x64 whatever(Registry.LocalMachine32 doesn't exist)
    /// </summary>
    static public string GetHKLM32StringValue(string subKeyName, string valueName)
    {
      // Passing the 32-bit view flag gives the redirected 32-bit hive in a 64-bit process.
      return GetValue(HKLM, subKeyName, valueName, REGSAM_WOW64_32KEY);
    }

    /// <summary>
    /// Sets string value to HKLM registry case.
    /// For x86 x64 case is Registry64 or Registry32 x32-x64 whatever(Registry.LocalMachine64 doesn't exist)
    /// </summary>
    static public bool SetHKLM64StringValue(string subKeyName, string valueName, string value)
    {
      return SetValue(subKeyName, valueName, value, REGSAM_WOW64_64KEY);
    }

    /// <summary>
    /// Sets string value to HKLM registry case.
    /// For x86 x64 case is Registry64 or Registry32 x32-x64 whatever(Registry.LocalMachine32 doesn't exist)
    /// </summary>
    static public bool SetHKLM32StringValue(string subKeyName, string valueName, string value)
    {
      return SetValue(subKeyName, valueName, value, REGSAM_WOW64_32KEY);
    }

    static public string GetHKCUStringValue(string subKeyName, string valueName)
    {
      // No view flag is passed, so the process's own view is used.
      return GetValue(HKCU, subKeyName, valueName, 0);
    }

    /// <summary>
    /// The same as Path.Combine but with path argument checking
    /// </summary>
    static public string Combine(string path1, string path2)
    {
      // Joins two fragments with a single backslash, as worked through below. An empty or null
      // side returns the other side unchanged, and when both are null or empty the second argument
      // comes back.
      char separator = '\\';
      if (string.IsNullOrEmpty(path1))
        return path2;
      if (string.IsNullOrEmpty(path2))
        return path1;

      bool endsSlash = (path1[path1.Length - 1] == separator);
      bool startsSlash = (path2[0] == separator);

      // "a" + "b" gives "a\b"; "a\" + "\b" drops one slash to give "a\b"; "a\" + "b" is joined as
      // it stands.
      if (!endsSlash && !startsSlash)
        return path1 + separator + path2;
      if (endsSlash && startsSlash)
        return path1.Substring(0, path1.Length - 1) + path2;
      return path1 + path2;
    }

    /// <summary>
    /// Loads value from current user registry key
    /// </summary>
    /// <param name="subKeyName">Key name</param>
    /// <param name="valueName">Value name to load</param>
    /// <returns>Loaded value or null if no such value</returns>
    static public object LoadUserValue(string subKeyName, string valueName)
    {
      try
      {
        // The key is opened read-only. A missing key, a missing value or any exception all produce
        // null.
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKeyName, false))
        {
          if (key != null)
            return key.GetValue(valueName, null);
        }
      }
      catch
      {
      }
      return null;
    }

    /// <summary>
    /// Saves any serialized value to current user registry key
    /// </summary>
    /// <param name="subKeyName">Key name</param>
    /// <param name="valueName">Value name to save</param>
    /// <param name="value">Value to save</param>
    static public void SaveUserValue(string subKeyName, string valueName, object value)
    {
      try
      {
        // Tries to open the key for writing first and creates the whole path only if that returns
        // null. Any failure, such as access denied, is silently ignored.
        using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKeyName, true)
          ?? Registry.CurrentUser.CreateSubKey(subKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree))
        {
          if (key != null)
            key.SetValue(valueName, value);
        }
      }
      catch
      {
      }
    }

    static public bool IsSubKeyExist(string setupKeyPath)
    {
      UIntPtr registryKey = UIntPtr.Zero;
      try
      {
        // Only checks whether the key can be opened for reading in the 32-bit view. A key that
        // exists but denies read access is therefore reported as absent.
        if (RegOpenKeyEx(HKLM, setupKeyPath, 0, (int)RegistryRights.ReadKey | RegistryHelper.REGSAM_WOW64_32KEY, out registryKey) == 0)
        {
          if (registryKey != UIntPtr.Zero)
            return true;
        }
        return false;
      }
      finally
      {
        if (registryKey != UIntPtr.Zero)
          RegCloseKey(registryKey);
      }
    }

    /// <summary>
    /// Lists the immediate subkeys of an HKLM key in the 32-bit view. It returns null if the key
    /// cannot be opened, and an empty array if the key has no children.
    /// </summary>
    static public string[] GetSubKeyNames(string keyPath)
    {
      UIntPtr registryKey = UIntPtr.Zero;

      try
      {
        if (RegOpenKeyEx(HKLM, keyPath, 0, (int)RegistryRights.ReadKey | RegistryHelper.REGSAM_WOW64_32KEY, out registryKey) == 0)
        {
          if (registryKey == UIntPtr.Zero)
            return null;

          List<string> list = new List<string>();
          // Names longer than 255 characters do not fit this buffer, and enumeration stops at the
          // first such name.
          uint number = 256;
          uint index = 0;
          StringBuilder keyName = new StringBuilder((int)number);
          long filetime;
          // The loop ends at the first nonzero status, which is normally the end of the list but
          // can also be an error; names read before that point are still returned.
          while (RegEnumKeyEx(registryKey, index, keyName, ref number,
            IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out filetime) == 0)
          {
            list.Add(keyName.ToString());
            index++;
            // Restores the buffer size, because the previous call replaced it with the length of
            // the last name.
            number = 256;
          }

          return list.ToArray();
        }
      }
      finally
      {
        if (registryKey != UIntPtr.Zero)
          RegCloseKey(registryKey);
      }

      return null;
    }

    #endregion

    #region Constants

    const uint HKEY_CURRENT_USER_KEY = 0x80000001;
    const uint HKEY_LOCAL_MACHINE_KEY = 0x80000002;
    /// <summary>
    /// Standard KEY_WOW64_64KEY and KEY_WOW64_32KEY access flags, which pick the registry view.
    /// </summary>
    const int REGSAM_WOW64_64KEY = 0x0100;
    const int REGSAM_WOW64_32KEY = 0x0200;

    #endregion

  }
}
