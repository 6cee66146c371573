/*
 * Stand-in for the installer's information: the setup's registry layout is not in the repository.
 * Review Assistant's install location is the folder of this assembly and its version is this assembly's;
 * Code Compare is looked up nowhere and so reported as not installed.
 */
using System;
using System.IO;
using System.Reflection;

namespace Devart.ReviewAssistant.Common
{
	public static class InstallInfoHelper
	{
		public static string ReviewAssistantInstallLocation
		{
			get { return Path.GetDirectoryName(typeof(InstallInfoHelper).Assembly.Location); }
		}

		public static string ReviewAssistantVersion
		{
			get { return GetVersion().ToString(); }
		}

		public static string ReviewAssistantBriefVersion
		{
			get { return GetVersion().ToString(2); }
		}

		public static string CodeCompareInstallLocation
		{
			get { return null; }
		}

		public static bool IsCodeCompareInstalled()
		{
			return !string.IsNullOrEmpty(CodeCompareInstallLocation);
		}

		private static Version GetVersion()
		{
			return typeof(InstallInfoHelper).Assembly.GetName().Version;
		}
	}
}
