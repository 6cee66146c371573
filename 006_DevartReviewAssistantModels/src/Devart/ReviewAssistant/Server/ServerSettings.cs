/*
 * Holds the server's persisted configuration as one shared Instance: web address, database
 * connection, SMTP options, routing level, query timeout and license text. Load reads the XML
 * settings file into Instance and fills missing values with defaults. It then finds and verifies a
 * license, publishes it to the license helper and the registry, and writes the file back once if
 * anything changed. After loading, any change to Instance makes the listener save the whole file.
 * The _load flag stops that during Load, and SetLicenseProvider must come before Load for
 * verification and the registry update to happen.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;

using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using System.ComponentModel;

namespace Devart.ReviewAssistant.Server
{
	[CLSCompliant(false)]
	public class ServerSettings : ModelBase<ServerSettings>
	{
		internal readonly static XmlSerializer serializer;
		readonly static XmlSerializerNamespaces namespaces;
		readonly static ModelChangeListener<ServerSettings> listener;

		public readonly static ServerSettings Instance;

		static ServerSettings()
		{
			serializer = new XmlSerializer(typeof(ServerSettings));
			namespaces = new XmlSerializerNamespaces();
			// Mapping the empty prefix to the empty namespace keeps XmlSerializer from adding its
			// default xsi and xsd declarations to the root element.
			namespaces.Add(string.Empty, string.Empty);
			Instance = new ServerSettings();
			// The callback saves after changes to Instance. While Load runs, _load is set, so Load
			// alone decides whether to save.
			listener = new ModelChangeListener<ServerSettings>(Instance, delegate()
			{
				if (!Instance._load)
					Instance.Save();
			});
		}

		/// <summary>
		/// Set by SetLicenseProvider and null until then. With it null, Load skips verification and
		/// skips publishing to the helper and registry.
		/// </summary>
		ILicenseHelper _licensehelper;

		string _url;
		/// <summary>
		/// Адрес для просмотра ревью, отсылаемый в письмах. Формат: http://localhost:8765/ra/server/8765/
		/// </summary>
		public string Url
		{
			get { return _url; }
			set
			{
				if (_url != value)
				{
					_url = value;
					OnChange();
				}
			}
		}

		string _connectionString;

		/// <summary>
		/// Строка подключения к базе
		/// </summary>
		public string ConnectionString
		{
			get { return _connectionString; }
			set
			{
				if (_connectionString != value)
				{
					_connectionString = value;
					OnChange();
				}
			}
		}

        /// <summary>
        /// Raises no change and is never written, because ShouldSerializeConnectingString returns
        /// false, but it is still read from the file. Load moves any non-empty value into
        /// ConnectionString.
        /// </summary>
        string _connectingString;
        public string ConnectingString
        {
            get { return _connectingString; }
            set { _connectingString = value; }
        }

        string _fromaddress;
        /// <summary>
        /// почтовый ящик с которого сервер отправляет письма
        /// </summary>
        public string MailFromAddress
        {
            get { return _fromaddress; }
            set
            {
                if (_fromaddress != value)
                {
                    _fromaddress = value;
                    OnChange();
                }
            }
        }

        string _mailserver;
        /// <summary>
        /// SMTP сервер для отправки писем
        /// </summary>
		public string MailServer
		{
			get { return _mailserver; }
			set
			{
				if (_mailserver != value)
				{
					_mailserver = value;
					OnChange();
				}
			}
		}

        /// <summary>
        /// int.MinValue marks "not set", and CheckAndCoerceValues replaces it with 25. MailTimeout
        /// and MailLoggingLevel use the same marker, defaulting to 100 and 1.
        /// </summary>
        int _mailport = int.MinValue;
        /// <summary>
        /// порт почтового сервера
        /// </summary>
        public int MailPort
        {
            get { return _mailport; }
            set
            {
                if (_mailport != value)
                {
                    _mailport = value;
                    OnChange();
                }
            }
        }

        int _mailtimeout = int.MinValue;
        /// <summary>
        /// таймаут подключения к SMTP серверу(в секундах) 
        /// </summary>
        public int MailTimeout
        {
            get { return _mailtimeout; }
            set
            {
                if (_mailtimeout != value)
                {
                    _mailtimeout = value;
                    OnChange();
                }
            }
        }

        bool _mailEnableSSL;
        /// <summary>
        /// использовать SSL для подключения
        /// </summary>
        public bool MailEnableSSL
        {
            get { return _mailEnableSSL; }
            set
            {
                if (_mailEnableSSL != value)
                {
                    _mailEnableSSL = value;
                    OnChange();
                }
            }
        }

        /// <summary>
        /// Nullable so a file without this element can be told apart from an explicit false. The
        /// getter still reports true in that case.
        /// </summary>
        bool? _mailValidateSSLCertificate;
        /// <summary>
        /// проверять ли сертификат SSL
        /// </summary>
        public bool MailValidateSSLCertificate
        {
            get { return _mailValidateSSLCertificate ?? true; }
            set
            {
                // Compares the stored bool? with the new bool, so the first assignment from null
                // always counts as a change, even when assigning true.
                if (_mailValidateSSLCertificate != value)
                {
                    _mailValidateSSLCertificate = value;
                    OnChange();
                }
            }
        }

        string _mailUsername;
        /// <summary>
        /// имя пользователя для аутентификации на SMTP сервере
        /// </summary>
        public string MailUsername
        {
            get { return _mailUsername; }
            set
            {
                if (_mailUsername != value)
                {
                    _mailUsername = value;
                    OnChange();
                }
            }
        }

        string _mailpassword;
        /// <summary>
        /// пароль
        /// </summary>
        public string MailPassword
        {
            get { return _mailpassword; }
            set
            {
                if (_mailpassword != value)
                {
                    _mailpassword = value;
                    OnChange();
                }
            }
        }

		string _mailUserDomain;
		/// <summary>
		/// домен который будет прописываться для всех пользователей
		/// </summary>
		[DefaultValue(null)]
		public string MailUserDomain
		{
			get { return _mailUserDomain; }
			set
			{
				if (_mailUserDomain != value)
				{
					_mailUserDomain = value;
					OnChange();
				}
			}
		}

        int _mailloggingLevel = int.MinValue;
        /// <summary>
        /// уровень логирования
        /// 0 - не логится
        /// 1 - ошибки
        /// 2 - ...
        /// </summary>
        public int MailLoggingLevel
        {
            get { return _mailloggingLevel; }
            set
            {
                if (_mailloggingLevel != value)
                {
                    _mailloggingLevel = value;
                    OnChange();
                }
            }
        }

        /// <summary>
        /// With DefaultValue(1), XmlSerializer omits the element when the value is 1, and a missing
        /// element leaves the field at its initial 1. CommandTimeout works the same way with 60.
        /// </summary>
        int _routingFilterLevel = 1;
        /// <summary>
        /// уровень фильтра для маршрутизации
        /// 0 - поиск совпадений и в конце пути и в середине
        /// 1 - поиск совпадений только в конце пути (по умолчанию)
        /// </summary>
        [DefaultValue(1)]
        public int RoutingFilterLevel
        {
            get { return _routingFilterLevel; }
            set
            {
                if (_routingFilterLevel != value)
                {
                    _routingFilterLevel = value;
                    OnChange();
                }
            }
        }

        int _commandTimeout = 60;
        /// <summary>
        /// Default Command Timeout for queries 
        /// </summary>
        [DefaultValue(60)]
        public int CommandTimeout
        {
            get { return _commandTimeout; }
            set
            {
                if (_commandTimeout != value)
                {
                    _commandTimeout = value;
                    OnChange();
                }
            }
        }

		/// <summary>
		/// A constant, so it is never part of the serialized settings.
		/// </summary>
		public const int ServerHostTimeout = 30;

        /// <summary>
        /// Holds the text made by CreateLicenseString, not a raw key. Load rewrites it on every
        /// load from the verified license, or writes the empty form when none is found.
        /// </summary>
        string _licensekey;
        public string LicenseKey
        {
            get { return _licensekey; }
            set
            {
                if (_licensekey != value)
                {
                    _licensekey = value;
                    OnChange();
                }
            }
        }

        /// <summary>
        /// Searched in this order by FindLicenseInFolders. On equal days left, the file found first
        /// wins.
        /// </summary>
        private readonly string[] _licensefolders = new string[] 
		{
			ProductPaths.CommonAppDataFolder, // license file or backup of active license key
			ProductPaths.ProgramFilesAppFolder // license file
		}; 

		/// <summary>
		/// The settings file that holds the server's database settings, in ProductPaths.CommonAppDataFolder.
		/// </summary>
		public static readonly string DatabaseFile = ProductNames.ServerConfig;

		/// <summary>
		/// Файл настроек.
		/// </summary>
		string Filename()
		{
			return Path.Combine(ProductPaths.CommonAppDataFolder, ProductNames.ServerConfig);
		}

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to deserialize. The constructor
		/// is hidden from editor listings, and other code goes through Instance.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ServerSettings()
		{
		}

        /// <summary>
        /// XmlSerializer calls this ShouldSerialize method and never writes ConnectingString, since
        /// it returns false.
        /// </summary>
        public bool ShouldSerializeConnectingString()
        {
            return false;
        }

        public void SetLicenseProvider(ILicenseHelper licenseHelper)
        {
            _licensehelper = licenseHelper;
            // Each time the helper's paid license changes, the formatted text is stored on
            // Instance, not this. That triggers a save through the listener unless Load is
            // running.
            _licensehelper.PaidLicenseChanged += delegate(object sender, EventArgs e)
			{
				Instance.LicenseKey = CreateLicenseString(_licensehelper.PaidLicense);
			};
        }

		private bool _load;
		/// <summary>
		/// Загрузка настроек из файла.
		/// </summary>
		public void Load()
		{
			// The finally block clears the flag even when loading throws, so later changes still
			// save.
			_load = true;
			try
			{
				ServerSettings config = null;
				// Чтение конфигурации
				try
				{
					using (FileStream fs = new FileStream(Filename(), FileMode.Open))
					{
						XmlTextReader txtreader = new XmlTextReader(fs);
						txtreader.XmlResolver = null;
						config = (ServerSettings)serializer.Deserialize(txtreader);
					}
				}
				catch (Exception e)
				{
					// A missing file is not an error: config stays null and defaults are used. Any
					// failure while the file exists is logged and rethrown.
					if (File.Exists(Filename()))
					{
						EventLogger.WriteEntry(e.GetExceptionInfo(), EventLogEntryType.Error);
						throw;
					}
				}

				bool changed = false;
				LicenseInfo newLicense = null;
				string oldLicenseKey = null;

				if (config != null)
				{
					// Taken before coercion so a license text rewritten below can be detected as a
					// change.
					oldLicenseKey = config.LicenseKey;
					// Coercion runs on the deserialized copy, not on Instance, so its defaults
					// arrive through Assign.
					changed = config.CheckAndCoerceValues();
					if (!string.IsNullOrEmpty(config.ConnectingString))
					{
						config.ConnectionString = config.ConnectingString;
						changed = true;
					}
					// Copies the settings listed in AssignInternal. LicenseKey is not among them
					// and is set below from the parsed license.
					Assign(config);
					newLicense = LicenseInfo.Parse(config.LicenseKey, GetType().Assembly);
				}
				else
				{
					// Without a readable file, this instance keeps its values, gets defaults and
					// is marked changed, so a first file is written.
					CheckAndCoerceValues();
					changed = true;
				}

				if (newLicense == null)
					newLicense = FindLicenseInFolders();

				// The license is dropped if the helper rejects it. Without a helper, any parsed
				// license is kept.
				if (_licensehelper != null && newLicense != null && !_licensehelper.Verify(newLicense))
					newLicense = null;

				LicenseKey = CreateLicenseString(newLicense);
				if (LicenseKey != oldLicenseKey)
					changed = true;

				if (_licensehelper != null)
				{
					// Publishing may fire PaidLicenseChanged. Its handler sets LicenseKey again,
					// which does not save while _load is set.
					_licensehelper.PaidLicense = newLicense;
					SaveSubscriptionEndDate();
				}

				// At most one save per load, covering defaults, a moved connection string and a
				// changed license text.
				if (changed)
					Save();
			}
			finally
			{
				_load = false;
			}
		}

		/// <summary>
		/// Mirrors the paid license's end date into a local machine registry value as eight digits:
		/// year, month, day. The value is removed when there is no license or it has expired. It
		/// reads _licensehelper directly, so a helper must be set. Every exception, including the
		/// one for a key that can be neither opened nor created, is logged and not rethrown.
		/// </summary>
		public void SaveSubscriptionEndDate()
		{
			const string subscriptionEndDateValueName = "SubscriptionEndDate";
			RegistryKey regKey = null;
			try
			{
				regKey = Registry.LocalMachine.OpenSubKey(ProductPaths.RegistryKey, true);
				if (regKey == null)
					regKey = Registry.LocalMachine.CreateSubKey(ProductPaths.RegistryKey);
				if (regKey == null)
					throw new InvalidOperationException(String.Format(Resources_En.CannotAccessRegistryKey,
						Path.Combine(ProductPaths.LocalMachine, ProductPaths.RegistryKey)));

				string valueStr = regKey.GetValue(subscriptionEndDateValueName, null) as string;
				if (_licensehelper.PaidLicense == null || _licensehelper.PaidLicense.IsExpired)
				{
					if (valueStr != null)
						regKey.DeleteValue(subscriptionEndDateValueName);
				}
				else
				{
					string newValueStr = _licensehelper.PaidLicense.EndDate.ToString("yyyyMMdd");
					// Writes only when the text differs, so an unchanged end date leaves the
					// registry untouched.
					if (newValueStr != valueStr)
						regKey.SetValue(subscriptionEndDateValueName, newValueStr);
				}
			}
			catch (Exception e)
			{
				EventLogger.WriteEntry(Resources_En.CannotSaveLicense, e);
			}
			finally
			{
				if (regKey != null)
					regKey.Dispose();
			}
		}

		/// <summary>
		/// Each line of license.ToString() is trimmed, empty lines are dropped, and the rest are
		/// joined with a newline plus four spaces. The whole is wrapped between that same prefix
		/// and a newline plus two spaces. Example: lines "A" and "  B" give newline, 4 spaces, A,
		/// newline, 4 spaces, B, newline, 2 spaces. A null license gives only the two wrappers.
		/// </summary>
		private static string CreateLicenseString(LicenseInfo license)
		{
			string newLine = Environment.NewLine + new string(' ', 4);

			string licString = string.Empty;
			if(license!=null)
                licString = license.ToString() ?? String.Empty;
			string[] lines = licString.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

			if (lines.Length > 0)
			{
				for (int i = 0; i < lines.Length; i++)
					lines[i] = lines[i].Trim();
				licString = string.Join(newLine, lines);
			}
			else
				licString = string.Empty;

			// Dropping the last two characters of newLine removes two of its four spaces.
			licString = newLine + licString + newLine.Substring(0, newLine.Length - 2);
			return licString;
		}

		/// <summary>
		/// Copies every serialized setting except LicenseKey, which Load sets from the parsed
		/// license. ConnectingString is not copied either.
		/// </summary>
		protected override void AssignInternal(ServerSettings obj)
		{
			Url = obj.Url;
			ConnectionString = obj.ConnectionString;
			MailFromAddress = obj.MailFromAddress;
			MailServer = obj.MailServer;
			MailPort = obj.MailPort;
			MailTimeout = obj.MailTimeout;
			MailEnableSSL = obj.MailEnableSSL;
			MailValidateSSLCertificate = obj.MailValidateSSLCertificate;
			MailUsername = obj.MailUsername;
			MailPassword = obj.MailPassword;
			MailUserDomain = obj.MailUserDomain;
			MailLoggingLevel = obj.MailLoggingLevel;
			RoutingFilterLevel = obj.RoutingFilterLevel;
			CommandTimeout = obj.CommandTimeout;
		}

		/// <summary>
		/// Проверка и корректировка загруженных настроек.
		/// </summary>
		private bool CheckAndCoerceValues()
		{
			// A listener on this object flips this only inside the using block. It ends true only
			// if a default actually altered a value; creating the folder does not count.
			bool changed = false;
			ModelChangeListener<ServerSettings> listener = new ModelChangeListener<ServerSettings>(
				this, delegate() { changed = true; });
			using (listener)
			{
				if(String.IsNullOrEmpty(Url))
					Url = string.Format("http://localhost:{0}/ra/server/{0}/", ProductPaths.DefaultPort);
				// The settings file lives in this folder, so it must exist before Save writes
				// there.
				if (!PathHelper.DirectoryExists(ProductPaths.CommonAppDataFolder))
					Directory.CreateDirectory(ProductPaths.CommonAppDataFolder);
                if (MailFromAddress == null)
                    MailFromAddress = String.Empty;
                if (MailServer == null)
                    MailServer = String.Empty;
                if (MailPort == int.MinValue)
                    MailPort = 25;
                if (MailTimeout == int.MinValue)
                    MailTimeout = 100;
                if (MailUsername == null)
                    MailUsername = String.Empty;
                if (MailPassword == null)
                    MailPassword = String.Empty;
                if (MailLoggingLevel == int.MinValue)
                    MailLoggingLevel = 1;
                // Tests the field, not the property, because the property already reads true for a
                // missing value.
                if (_mailValidateSSLCertificate == null)
                    MailValidateSSLCertificate = true;
                // A null key becomes the empty license text, so the element always gets written.
                if (LicenseKey == null)
                    LicenseKey = CreateLicenseString(null);
			}
			return changed;
		}

		/// <summary>
		/// Loads every file ending in LicenseInfo.DefaultSuffix from the license folders. Empty or
		/// missing folders and files that fail to load are skipped. It returns the license with the
		/// largest DaysBeforeExpired, or null when none loaded.
		/// </summary>
		private LicenseInfo FindLicenseInFolders()
		{
			List<LicenseInfo> list = new List<LicenseInfo>();
			foreach (string folder in _licensefolders)
			{
				if (String.IsNullOrEmpty(folder))
					continue;
				DirectoryInfo dirInfo = new DirectoryInfo(folder);
				if (!dirInfo.Exists)
					continue;
				foreach(var fileInfo in dirInfo.GetFiles("*" + LicenseInfo.DefaultSuffix))
				{
					try
					{
						LicenseInfo license = LicenseInfo.FromFile(fileInfo.FullName, GetType().Assembly);
						list.Add(license);
					}
					catch
					{
					}
				}
			}

			int maxDays = int.MinValue;
			LicenseInfo result = null;
			foreach (LicenseInfo licenseInfo in list)
			{
				// Strictly greater, so on a tie the earlier license stays. Example: 10 and 30 days
				// left picks the 30-day license.
				if (maxDays < licenseInfo.DaysBeforeExpired)
				{
					maxDays = licenseInfo.DaysBeforeExpired;
					result = licenseInfo;
				}
			}

			return result;
		}
		
		/// <summary>
		/// Сохранение настроек в файл.
		/// </summary>
		private void Save()
		{
			try
			{
				// Serializes with UTF-8 declared, strips an xsi/xsd declaration pair with the
				// regex, and writes the file. Failures are logged and not rethrown, so callers,
				// including the listener, never see an exception.
				StringWriterWithEncoding txtwriter = new StringWriterWithEncoding(Encoding.UTF8);
				serializer.Serialize(txtwriter, this, namespaces);

				Regex reg = new Regex("xmlns:xsi=\"[^\"]+\"\\s+xmlns:xsd=\"[^\"]+\"");
				string xml = reg.Replace(txtwriter.ToString(), string.Empty);
				
				File.WriteAllText(Filename(), xml, Encoding.UTF8);
			}
			catch (Exception e)
			{
				EventLogger.WriteEntry(e.GetExceptionInfo(), EventLogEntryType.Error);
			}
		}
	}
}
