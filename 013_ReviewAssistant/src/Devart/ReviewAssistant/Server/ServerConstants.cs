/*
 * Small constants and helpers the server's start calls, written from their callers (ServerService,
 * ReviewAssistantService.Open). The plain values come from the other copy of the service start
 * (ReviewAssistantService2: service name, the default administrator's full name) and from the client's default
 * connection (008 ReviewAssistantOptions: user "Administrator" with the password "Administrator").
 */
using System;
using System.IO;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Server
{
  internal static class ServiceConstants
  {
    public const string ServiceName = "ReviewAssistant";
  }

  internal static class DefaultValues
  {
    /// <summary>
    /// The default administrator's login; it is also his first password.
    /// </summary>
    public const string AdminLogin = "Administrator";

    public const string FullName = "Default administrator";
  }

  /// <summary>
  /// The names ServerService uses to repair a culture whose upper case breaks "invariant" (the Turkish I).
  /// </summary>
  internal static class CultureConstants
  {
    public const string InvariantName = "invariant";

    public const string InvariantCulture = "INVARIANT";

    /// <summary>
    /// The static field of CultureInfo that holds the invariant culture (.NET Framework; Mono names it otherwise,
    /// and then nothing is set).
    /// </summary>
    public const string InvariantCultureFix = "s_InvariantCultureInfo";
  }

  internal static class RegistryKeyNames
  {
    /// <summary>
    /// The kind of SQL Server the installer set up (MsSqlDatabaseHelper.LocalDbKeyType / ExpressDbKeyType).
    /// </summary>
    public const string MsSqlDbType = "MsSqlDbType";
  }

  internal static class FileHelper
  {
    /// <summary>
    /// Makes sure the server's data folder (settings and licence files) exists before the host opens.
    /// </summary>
    public static void CheckCreated()
    {
      if (!Directory.Exists(ProductPaths.CommonAppDataFolder))
        Directory.CreateDirectory(ProductPaths.CommonAppDataFolder);
    }
  }

  /// <summary>
  /// Names the type that holds the service's runtime version (ReviewAssistantService).
  /// </summary>
  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  internal sealed class RuntimeVersionHolderAttribute : Attribute
  {
    public RuntimeVersionHolderAttribute(Type holderType)
    {
    }
  }

  /// <summary>
  /// The holder of the server's runtime version named by ReviewAssistantService's attribute; nothing reads it.
  /// </summary>
  internal static class ServerRuntimeVersion
  {
  }
}
