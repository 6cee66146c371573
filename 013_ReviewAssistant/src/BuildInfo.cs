/*
 * Supplies the server product's descriptive settings and a trial status. The constructor fills the
 * resource names, the assembly version and a product key. Protected setters fill the other fields,
 * and some of them also derive a path by prefixing a decoded string. GetValue maps each SettingKey
 * onto those fields. The logo and icon are read from manifest resources of the executing assembly.
 * CheckStatus first builds the stamp file path under common application data, then reads and
 * possibly rewrites that file, keeping the result in a static array shared by every instance.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Security;

using Devart.Common;

internal class BuildInfo : ProductInfoBase, IBuildInfo {

	protected string Comment;

	#region Private Static UInt32 myVarHashKey
	private static uint myVarHashKey = 0xf1e2d3c4;
	/// <summary>
	/// Shared by all instances: slot 0 caches the status and stays 0 until a stamp is matched,
	/// slots 1 and 2 hold the two identifiers, and slot 3 holds the stamp file path that
	/// ResolveStampPath fills once.
	/// </summary>
	private static object [] protectRazorValues = new object [4] {0, null, null, null};
	#endregion Private Static UInt32 myVarHashKey

	private string title;
	private string author;
	private string copyright;
	private string configKey;
	private string configKeyPath;
	private string productKey;
	private string productKeyPath;
	private string supportContact;
	private string supportContactPath;
	private string releaseNotes;
	private string releaseNotesPath;
	private string website;
	private string edition;
	private string trademark;
	private string culture;
	private Version version;
	private string imageResource;
	private string iconResource;
	private Icon icon;
	private Guid firstId;
	private Guid secondId;
	private string identifierTag = string.Empty;
	private string distributor;
	private string legal;
	private string notice;

	/// <summary>
	/// The product key goes through SetProductKey so that productKeyPath is derived along with it;
	/// the version comes from the executing assembly unless SetVersion later replaces it.
	/// </summary>
	public BuildInfo() {
		imageResource = ResourceDecoder.GetText(-1621924611);
		iconResource = ResourceDecoder.GetText(-1621924667);
		version = Assembly.GetExecutingAssembly().GetName().Version;
		Comment = string.Empty;
		SetProductKey(ResourceDecoder.GetText(-1621924691));
	}

	protected string GetTitle() {
		return title;
	}

	protected void SetTitle(string value) {
		title = value;
	}

	protected string GetAuthor() {
		return author;
	}

	protected void SetAuthor(string value) {
		author = value;
	}

	protected string GetCopyright() {
		return copyright;
	}

	protected void SetCopyright(string value) {
		copyright = value;
	}

	protected string GetImageResource() {
		return imageResource;
	}

	protected void SetImageResource(string value) {
		imageResource = value;
	}

	protected string GetIconResource() {
		return iconResource;
	}

	protected void SetIconResource(string value) {
		iconResource = value;
	}

	/// <summary>
	/// Only Alpha, Beta and ReleaseCandidate get a label; any other build type yields an empty
	/// string, and the prefix is added only to a non-empty label, so that result stays empty
	/// whatever withPrefix is.
	/// </summary>
	public static string GetBuildTypeLabel(BuildType buildType, bool withPrefix) {
		string label = string.Empty;
		switch (buildType) {
			case BuildType.Alpha:
				label = ResourceDecoder.GetText(-1621924686);
				break;
			case BuildType.Beta:
				label = ResourceDecoder.GetText(-1621924730);
				break;
			case BuildType.ReleaseCandidate:
				label = ResourceDecoder.GetText(-1621924707);
				break;
		}
		if (withPrefix && label.Length > 0) {
			label = ResourceDecoder.GetText(-1621929542) + label;
		}
		return label;
	}

	public static string GetBuildSuffix(bool append) {
		string suffix = string.Empty;
		if (append && suffix.Length > 0) {
			suffix += ResourceDecoder.GetText(-1621924717);
		}
		return suffix;
	}

	/// <summary>
	/// Returns null when the executing assembly has no resource named by iconResource; otherwise
	/// the stream goes straight to the Icon constructor.
	/// </summary>
	protected Icon LoadIcon() {
		Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(iconResource);
		if (stream != null) {
			using (stream) {
				return new Icon(stream);
			}
		}
		return null;
	}

	protected void SetVersion(Version value) {
		version = value;
	}

	/// <summary>
	/// The config key, support contact and release notes paths share one decoded prefix, while
	/// SetProductKey uses a different one.
	/// </summary>
	protected void SetConfigKey(string value) {
		configKey = value;
		configKeyPath = ResourceDecoder.GetText(-1621924501) + value;
	}

	protected void SetProductKey(string value) {
		productKey = value;
		productKeyPath = ResourceDecoder.GetText(-1621924483) + value;
	}

	protected void SetSupportContact(string value) {
		supportContact = value;
		supportContactPath = ResourceDecoder.GetText(-1621924501) + value;
	}

	protected void SetReleaseNotes(string value) {
		releaseNotes = value;
		releaseNotesPath = ResourceDecoder.GetText(-1621924501) + value;
	}

	protected void SetWebsite(string value) {
		website = value;
	}

	protected void SetEdition(string value) {
		edition = value;
	}

	protected void SetTrademark(string value) {
		trademark = value;
	}

	protected void SetCulture(string value) {
		culture = value;
	}

	protected void SetDistributor(string value) {
		distributor = value;
	}

	protected void SetNotice(string value) {
		notice = value;
	}

	protected void SetLegal(string value) {
		legal = value;
	}

	protected void SetIdentifiers(Guid first, Guid second, string tag) {
		firstId = first;
		secondId = second;
		identifierTag = tag;
	}

	/// <summary>
	/// Company name and company info come from decoded strings rather than fields. A field that was
	/// never set yields null here, and GetValue turns that null into an empty string. Notice falls
	/// back to Comment while no notice has been set.
	/// </summary>
	private string ResolveSetting(SettingKey key) {
		switch (key) {
			case SettingKey.CompanyName:
				return ResourceDecoder.GetText(-1621924529);
			case SettingKey.CompanyInfo:
				return ResourceDecoder.GetText(-1621924544);
			case SettingKey.Title:
				return title;
			case SettingKey.Author:
				return author;
			case SettingKey.Copyright:
				return copyright;
			case SettingKey.Comment:
				return Comment;
			case SettingKey.ConfigKey:
				return configKey;
			case SettingKey.ConfigKeyPath:
				return configKeyPath;
			case SettingKey.ProductKey:
				return productKey;
			case SettingKey.ProductKeyPath:
				return productKeyPath;
			case SettingKey.SupportContact:
				return supportContact;
			case SettingKey.SupportContactPath:
				return supportContactPath;
			case SettingKey.ReleaseNotes:
				return releaseNotes;
			case SettingKey.ReleaseNotesPath:
				return releaseNotesPath;
			case SettingKey.Website:
				return website;
			case SettingKey.Edition:
				return edition;
			case SettingKey.Trademark:
				return trademark;
			case SettingKey.Culture:
				return culture;
			case SettingKey.Distributor:
				return distributor;
			case SettingKey.Notice:
				return notice ?? Comment;
			case SettingKey.Legal:
				return legal;
			default:
				return string.Empty;
		}
	}

	public BuildType AssemblyBuildType {
		get {
			return AssemblyBuildTypeAttribute.GetAssemblyBuildType(Assembly.GetExecutingAssembly());
		}
	}

	/// <summary>
	/// The icon is loaded on first read and cached; when LoadIcon returns null nothing is cached,
	/// so each later read tries the resource again.
	/// </summary>
	public Icon AppIcon {
		get {
			if (icon == null) {
				icon = LoadIcon();
			}
			return icon;
		}
	}

	public Version Version {
		get {
			return version;
		}
	}

	/// <summary>
	/// Only ImageKind.Logo produces an image; other kinds, a null resource name or a missing
	/// resource all return null, and the stream is closed in finally even if Image.FromStream
	/// throws.
	/// </summary>
	public Image LoadImage(ImageKind kind) {
		Image image = null;
		if (kind == ImageKind.Logo) {
			Assembly assembly = Assembly.GetExecutingAssembly();
			if (assembly != null && imageResource != null) {
				Stream stream = null;
				try {
					stream = assembly.GetManifestResourceStream(imageResource);
					if (stream != null) {
						image = Image.FromStream(stream);
					}
				} finally {
					if (stream != null) {
						stream.Close();
					}
				}
			}
		}
		return image;
	}

	public virtual string GetValue(SettingKey key) {
		return ResolveSetting(key) ?? string.Empty;
	}

	/// <summary>
	/// The path must be resolved before the read, because ReadTrialState takes it from slot 3 of
	/// the shared array.
	/// </summary>
	public int CheckStatus {
		get {
			ResolveStampPath();
			return ReadTrialState();
		}
	}

	/// <summary>
	/// A missing or unreadable file leaves data null, so nothing is matched or rewritten and the
	/// value already in slot 0 is returned.
	/// </summary>
	private int ReadTrialState() {
		byte[] data = null;
		string path = null;
		try {
			path = (string)protectRazorValues[3];
			data = File.ReadAllBytes(path);
		} catch (ArgumentException) {
		} catch (NotSupportedException) {
		} catch (IOException) {
		} catch (SecurityException) {
		} catch (UnauthorizedAccessException) {
		}

		bool rewrite = false;
		int index = 4;
		// The file is scanned only while no status is cached; once slot 0 is non-zero, every later
		// call in the process returns it without reading the file.
		if ((int)protectRazorValues[0] == 0) {
			if (data != null && index < data.Length - 8) {
				long check = data[index++] + data[index++] << 8 + data[index++] << 16 + data[index++] << 24;
				// Each 8-byte little-endian window outside the area around the check bytes is
				// XORed into the running check. The first window whose decimal text hashes to the
				// current check is taken as the stamp, in UTC ticks.
				for (int offset = 4; offset < data.Length - 8; offset++) {
					if (offset + 8 < index || offset > index + 8) {
						long stamp = data[offset] + ((long)data[offset + 1] << 8) + ((long)data[offset + 2] << 16) + ((long)data[offset + 3] << 24) + ((long)data[offset + 4] << 32) + ((long)data[offset + 5] << 40) + ((long)data[offset + 6] << 48) + ((long)data[offset + 7] << 56);
						check ^= stamp;
						if (stamp.ToString().GetHashCode() == check) {
							DateTime now = DateTime.Now.ToUniversalTime();
							TimeSpan age = new TimeSpan(now.Ticks - stamp);
							// The elapsed days are ORed with a constant, so a matched status is
							// never zero. Rewrite depends on the minutes component of the age, not
							// on the total: an age of 1 day 3 minutes gives Minutes 3, so no
							// rewrite.
							protectRazorValues[0] = age.Days | 1966080;
							rewrite = age.Minutes >= 5;
							break;
						}
					}
				}
			}
		}

		if (rewrite) {
			// The new file holds 700 to 899 random bytes. The current UTC ticks, XORed with the
			// hash of their decimal text, go little-endian at a random offset of at least 4, and
			// the four hash bytes go at another random offset.
			Random random = new Random();
			data = new byte[random.Next(700, 900)];
			for (int i = 0; i < data.Length; i++) {
				data[i] = (byte)random.Next(0, 256);
			}
			long ticks = DateTime.Now.ToUniversalTime().Ticks;
			int hash = ticks.ToString().GetHashCode();
			ticks ^= hash;
			index = random.Next(4, data.Length - 8);
			for (int i = 0; i < 8; i++) {
				data[index + i] = (byte)(ticks >> (8 * i) & 255L);
			}
			int hashIndex;
			do {
				hashIndex = random.Next(4, data.Length - 4);
			} while (hashIndex + 4 < index || hashIndex > index + 4);
			for (int i = 0; i < 4; i++) {
				data[hashIndex + i] = (byte)(hash >> (8 * i) & 255);
			}
			// The read-only flag is cleared first, because File.WriteAllBytes fails on an existing
			// read-only file.
			if (File.Exists(path)) {
				FileAttributes attributes = File.GetAttributes(path);
				if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly) {
					attributes &= ~FileAttributes.ReadOnly;
					File.SetAttributes(path, attributes);
				}
			}
			File.WriteAllBytes(path, data);
		}
		return (int)protectRazorValues[0];
	}

	/// <summary>
	/// Runs its body once per process: once slot 3 is set, changing the identifiers, company name
	/// or culture no longer moves the file.
	/// </summary>
	private void ResolveStampPath() {
		if (protectRazorValues[3] == null) {
			char first = 'd';
			char second = 'a';
			char third = 't';
			protectRazorValues[1] = firstId;
			protectRazorValues[2] = secondId;
			string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), Path.Combine(GetValue(SettingKey.CompanyName), GetValue(SettingKey.Culture)));
			char buildLetter;
			// The build type becomes a single letter in the file name, with 'r' for every other
			// type, so each build type keeps its own stamp file next to the identifier tag.
			switch (AssemblyBuildType) {
				case BuildType.Alpha:
					buildLetter = 'a';
					break;
				case BuildType.Beta:
					buildLetter = 'b';
					break;
				case BuildType.ReleaseCandidate:
					buildLetter = 'c';
					break;
				default:
					buildLetter = 'r';
					break;
			}
			string fileName = string.Format(ResourceDecoder.GetText(-1621924563), first, second, third, second, identifierTag, buildLetter);
			protectRazorValues[3] = Path.Combine(folder, fileName);
		}
	}
}
