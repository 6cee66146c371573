/*
 * Stand-in for the product's licence class. The signed licence format and the key that verifies a licence
 * are not in the repository, so Parse and FromFile accept no text: every licence key is refused, none is made.
 * FromData rebuilds a licence the server has already verified and sent as ToBytes() data (signature removed).
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Devart.Common
{
	public class LicenseInfo
	{
		public const string DefaultSuffix = ".key";

		private LicenseType licenseType;
		private string userName;
		private string company;
		private string licenseNumber;
		private int userCount;
		private DateTime endDate;
		private byte[] signature;
		private bool? isExpired;

		private LicenseInfo()
		{
		}

		public LicenseType LicenseType
		{
			get { return licenseType; }
		}

		public string UserName
		{
			get { return userName; }
		}

		public string Company
		{
			get { return company; }
		}

		public string LicenseNumber
		{
			get { return licenseNumber; }
		}

		public int UserCount
		{
			get { return userCount; }
		}

		public DateTime EndDate
		{
			get { return endDate; }
		}

		public byte[] Signature
		{
			get { return signature; }
			set { signature = value; }
		}

		public bool IsExpired
		{
			get { return isExpired ?? endDate.Date < DateTime.Today; }
		}

		public bool IsSubscriptionExpired
		{
			get { return licenseType == LicenseType.Subscription && IsExpired; }
		}

		public int DaysBeforeExpired
		{
			get
			{
				if (endDate == DateTime.MaxValue)
					return int.MaxValue;
				return (int)(endDate.Date - DateTime.Today).TotalDays;
			}
		}

		/// <summary>
		/// Reads a licence from its text. Returns null when the text is not a licence signed for the assembly.
		/// </summary>
		public static LicenseInfo Parse(string text, Assembly assembly)
		{
			// No verification key is available here: no text is a verified licence.
			return null;
		}

		public static LicenseInfo FromFile(string fileName, Assembly assembly)
		{
			LicenseInfo license = Parse(File.ReadAllText(fileName), assembly);
			if (license == null)
				throw new InvalidDataException("The file is not a valid license: " + fileName);
			return license;
		}

		public static LicenseInfo FromData(byte[] data, bool isExpired)
		{
			var license = new LicenseInfo();
			using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
			{
				license.licenseType = (LicenseType)reader.ReadInt32();
				license.userName = reader.ReadString();
				license.company = reader.ReadString();
				license.licenseNumber = reader.ReadString();
				license.userCount = reader.ReadInt32();
				license.endDate = DateTime.FromBinary(reader.ReadInt64());
				int signatureLength = reader.ReadInt32();
				license.signature = signatureLength > 0 ? reader.ReadBytes(signatureLength) : null;
			}
			license.isExpired = isExpired;
			return license;
		}

		public byte[] ToBytes()
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new BinaryWriter(stream, Encoding.UTF8))
				{
					writer.Write((int)licenseType);
					writer.Write(userName ?? string.Empty);
					writer.Write(company ?? string.Empty);
					writer.Write(licenseNumber ?? string.Empty);
					writer.Write(userCount);
					writer.Write(endDate.ToBinary());
					writer.Write(signature != null ? signature.Length : 0);
					if (signature != null)
						writer.Write(signature);
				}
				return stream.ToArray();
			}
		}
	}
}
