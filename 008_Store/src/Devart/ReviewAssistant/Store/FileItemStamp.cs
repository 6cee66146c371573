/*
 * Records a file's edition number and a hash of its revision id, and compares stamps by both
 * values.
 */
using System;
using System.Xml.Serialization;

namespace Devart.ReviewAssistant.Store
{
	public class FileItemStamp : IEquatable<FileItemStamp>
	{
		public FileItemStamp()
		{
		}

		public FileItemStamp(int editionNo, string revisionId)
		{
			EditionNo = editionNo;
			RevisionHash = revisionId.GetHashCode();
		}

		[XmlElement("Edition")]
		public int EditionNo { get; set; }

		[XmlElement("Revision")]
		public int RevisionHash { get; set; }

		#region IEquatable members

		public bool Equals(FileItemStamp other)
		{
			// A null other yields false instead of throwing.
			return other != null && EditionNo == other.EditionNo && RevisionHash == other.RevisionHash;
		}
		#endregion
	}

}
