/*
 * Static names and locations built from the ReviewAssistant folder name: the registry key, the
 * default port, the shared and per-user application-data folders, and the install folder taken
 * from InstallInfoHelper.
 */
using System;
using System.Globalization;
using System.IO;

namespace Devart.ReviewAssistant.Common
{
	public static class ProductPaths
	{
		public static readonly string ConfigFolderName = "ReviewAssistant";

		public static readonly int DefaultPort = 85;

		/// <summary>
		/// Static initializers run in textual order, so ConfigFolderName must stay declared above
		/// every field that uses it.
		/// </summary>
		public static readonly string RegistryKey = @"Software\Devart\" + ConfigFolderName;

		public static readonly string LocalMachine = "HKEY_LOCAL_MACHINE";

		public static readonly string CommonAppDataFolder = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
			Path.Combine("Devart", ConfigFolderName));

		public static readonly string ProgramFilesAppFolder = InstallInfoHelper.ReviewAssistantInstallLocation;

		public static readonly string UserAppDataFolder = Path.Combine(
			Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
			string.Format(CultureInfo.InvariantCulture, "Devart\\{0}", ConfigFolderName));
	}
}
