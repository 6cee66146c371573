/*
 * Serializable license record holding the license's raw bytes and a flag that tells whether it has
 * expired.
 */
using System;
using System.Runtime.Serialization;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Contracts
{
    [DataContract]
	public class LicenseData
	{
		public LicenseData()
        {
        }

        [DataMember]
		public Byte[] BinaryData { get; set; }

        [DataMember]
		public Boolean IsExpired { get; set; }
    }
}
