using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Linq;
using Microsoft.VisualStudio.Setup.Configuration;

namespace Devart.Common
{
	/// <summary>
	/// Represents the information about the installed instance of Visual Studio.
	/// </summary>
	public class VsInstance
	{
		private const string SetupConfigurationClassId = "177F0C4A-1CD3-4DE7-A32C-71DBBB9FA36D";

		private static readonly string[] ProductNames = new string[] { "ProductName1", "ProductName2", "ProductName3", "ProductName4" };

		private static List<VsInstance> m_allInstances;

		private System.Runtime.InteropServices.ComTypes.FILETIME m_installationDate;

		private string m_displayName;
		private string m_installDir;
		private string m_version;

		#region Constructors
		public VsInstance()
		{
		}
		#endregion Constructors

		#region Properties
		#region DisplayName
		/// <summary>
		/// Gets or sets the display name.
		/// </summary>
		/// <value>The name of the display.</value>
		public string DisplayName
		{
			get
			{
				return m_displayName;
			}
			set
			{
				m_displayName = value;
			}
		}
		#endregion DisplayName

		#region InstallDir
		/// <summary>
		/// Gets or sets the install DIR.
		/// </summary>
		/// <value>The install DIR.</value>
		public string InstallDir
		{
			get
			{
				return m_installDir;
			}
			set
			{
				m_installDir = value;
			}
		}
		#endregion InstallDir

		#region Version
		/// <summary>
		/// Gets or sets the version.
		/// </summary>
		/// <value>The version.</value>
		public string Version
		{
			get
			{
				return m_version;
			}
			set
			{
				m_version = value;
			}
		}
		#endregion Version
		#endregion Properties

		#region Methods
		#region GetAllInstances
		/// <summary>
		/// Gets the last Visual Studio instances.
		/// </summary>
		/// <param name="includeNulls">if set to <c>true</c> includes nulls into the returned list for missing instances.</param>
		/// <param name="ignoreVs17Exceptions">if set to <c>true</c> then exceptions in VS 17 availability processing will be ignored.</param>
		/// <returns>The list of Visual Studio instances.</returns>
		public static List<VsInstance> GetAllInstances(bool includeNulls, bool ignoreVs17Exceptions)
		{
			List<VsInstance> instances = new List<VsInstance>();
			instances.Add(CreateInstance(@"8.0", "2005"));
			instances.Add(CreateInstance(@"9.0", "2008"));
			instances.Add(CreateInstance(@"10.0", "2010"));
			instances.Add(CreateInstance(@"11.0", "2012"));
			try
			{
				instances.AddRange(VsInstance.CreateVs17Instances(15, ignoreVs17Exceptions));
			}
			catch (Exception e)
			{
				if (!(e is System.IO.FileNotFoundException && e.Message.IndexOf("Microsoft.VisualStudio.Setup.Configuration.Interop", StringComparison.InvariantCultureIgnoreCase) >= 0))
					throw;
			}
			if (!includeNulls)
			{
				instances.RemoveAll(delegate(VsInstance instance) { return instance == null; });
			}
			return instances;
		}
		#endregion GetAllInstances

		#region GetCurrentVsInstanceId
		public static string GetCurrentVsInstanceId()
		{
#if !INTEGRATION_VSTS_VS2022_TOOLS
			try
			{
				return ((SetupConfiguration)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(SetupConfigurationClassId)))).GetInstanceForCurrentProcess().GetInstanceId();
			}
			catch
			{
				//ignore
			}
#endif
			return null;
		}
		#endregion GetCurrentVsInstanceId

		#region CreateVs17Instances
		private static List<VsInstance> CreateVs17Instances(int minVersion, bool ignoreExceptions)
		{
			if (m_allInstances == null)
			{
				m_allInstances = new List<VsInstance>();

#if !INTEGRATION_VSTS_VS2022_TOOLS
				try
				{
					ISetupInstance[] vsInstances = new ISetupInstance[100];
					ISetupConfiguration2 setupConfiguration = (SetupConfiguration)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid(SetupConfigurationClassId)));
					int actualInstancesCount = 0;

					setupConfiguration.EnumAllInstances().Next(vsInstances.Length, vsInstances, out actualInstancesCount);
				
					Dictionary<string, int> instancesDisplayNameCounters = new Dictionary<string, int>();

					int instanceIndex;
					for (instanceIndex = 0; instanceIndex < actualInstancesCount; ++instanceIndex)
					{
						string instanceDisplayName = vsInstances[instanceIndex].GetDisplayName(0);
						int instanceDisplayNameCounter;
						instancesDisplayNameCounters.TryGetValue(instanceDisplayName, out instanceDisplayNameCounter);
						++instanceDisplayNameCounter;
						instancesDisplayNameCounters[instanceDisplayName] = instanceDisplayNameCounter;
					}

					for (instanceIndex = 0; instanceIndex < actualInstancesCount; ++instanceIndex)
					{
						ISetupInstance vsInstance = vsInstances[instanceIndex];
						string[] instanceVersion = vsInstance.GetInstallationVersion().Split('.');
						if (instanceVersion.Length > 1)
						{
							string shortInstanceVersion = instanceVersion[0] + "." + instanceVersion[1];
							string instanceDisplayName = vsInstance.GetDisplayName(0);
							if (ProductNames.Any(name => instanceDisplayName.IndexOf(name, StringComparison.InvariantCultureIgnoreCase) >= 0))
							{
								if (instancesDisplayNameCounters[instanceDisplayName] > 1)
								{
									instanceDisplayName = string.Format(
										CultureInfo.InvariantCulture, "{0} ({1})", instanceDisplayName, shortInstanceVersion);
								}
								m_allInstances.Add(new VsInstance()
								{
									DisplayName = instanceDisplayName,
									InstallDir = vsInstance.ResolvePath(null),
									Version = shortInstanceVersion,
									m_installationDate = vsInstance.GetInstallDate()
								});
							}
						}
					}
				}
				catch
				{
					if (!ignoreExceptions)
					{
						m_allInstances = null;
						throw;
					}
					//ignore
				}
#endif
			}

			List<VsInstance> versionedInstances = new List<VsInstance>(10);
			foreach (VsInstance instance in m_allInstances)
			{
				Version version = new Version(instance.Version);
				if (version.Major >= minVersion)
				{
					versionedInstances.Add(instance);
				}
			}
			versionedInstances.Sort(delegate(VsInstance instance1, VsInstance instance2)
			{
				int compareResultDw = instance1.m_installationDate.dwHighDateTime.CompareTo(instance2.m_installationDate.dwHighDateTime);
				if (compareResultDw == 0)
				{
					compareResultDw = instance1.m_installationDate.dwLowDateTime.CompareTo(instance2.m_installationDate.dwLowDateTime);
				}
				return compareResultDw;
			});
			if (versionedInstances.Count > 10)
			{
				versionedInstances.RemoveRange(10, versionedInstances.Count - 10);
			}
			while (versionedInstances.Count < 10)
			{
				versionedInstances.Add(null);
			}
			return versionedInstances;
		}
		#endregion CreateVs17Instances

		#region CreateInstance
		private static VsInstance CreateInstance(string versionKey, string version)
		{
			string subKeyName = @"SOFTWARE\Microsoft\VisualStudio\" + versionKey;
			string installDir = RegistryHelper.GetHKLM32StringValue(subKeyName, "InstallDir");
			if (!string.IsNullOrEmpty(installDir) && IsThereInstalledProduct(subKeyName + @"\InstalledProducts"))
			{
				return new VsInstance() { DisplayName = version, InstallDir = installDir, Version = versionKey };
			}
			return null;
		}
		#endregion CreateInstance

		#region IsThereInstalledProduct
		private static bool IsThereInstalledProduct(string subKeyName)
		{
			if (!RegistryHelper.IsSubKeyExist(subKeyName))
				return false;

			string productsKeyName = subKeyName + "\\Products";
			if (RegistryHelper.IsSubKeyExist(productsKeyName))
			{
				foreach (string instanceGuid in RegistryHelper.GetSubKeyNames(productsKeyName))
				{
					string lowerInstanceGuid = instanceGuid.ToLowerInvariant();
					if (lowerInstanceGuid != "76e2c260cc5cbaa40840cd9e71239e15" && lowerInstanceGuid != "6817c30069198443985d1facf51ba7fd")
					{
						return true;
					}
				}
			}
			bool has1033SubKey = false;
			bool hasSdkSubKey = false;
			foreach (string instanceGuid in RegistryHelper.GetSubKeyNames(subKeyName))
			{
				string lowerInstanceGuid = instanceGuid.ToLowerInvariant();
				if (lowerInstanceGuid == "b95eb45f-007c-491b-85e8-cc51274616fb")
				{
					has1033SubKey = true;
				}
				if (lowerInstanceGuid.Contains("937bcb36-4022-43b6-"))
				{
					hasSdkSubKey = true;
				}
			}
			return has1033SubKey && hasSdkSubKey;
		}
		#endregion IsThereInstalledProduct
		#endregion Methods
	}
}
