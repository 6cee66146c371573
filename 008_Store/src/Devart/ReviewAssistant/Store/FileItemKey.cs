/*
 * Identifies a file within a review repository by the repository Guid plus an int hash of its
 * relative path, serialized as Repository and Path elements.
 */
using System;
using System.Xml.Serialization;


namespace Devart.ReviewAssistant.Store
{
	public class FileItemKey : IEquatable<FileItemKey>
	{
		public FileItemKey()
		{
		}

		public FileItemKey(int relativePathHash, Guid reviewRepositoryId)
		{
			RelativePathHash = relativePathHash;
			ReviewRepositoryId = reviewRepositoryId;
		}

		public FileItemKey(string relativePath, Guid reviewRepositoryId)
		{
			// Upper-casing before hashing makes paths that differ only in letter case produce the
			// same key.
			RelativePathHash = relativePath.ToUpperInvariant().GetHashCode();
			ReviewRepositoryId = reviewRepositoryId;
		}

		[XmlElement("Repository")]
		public Guid ReviewRepositoryId { get; set; }

		[XmlElement("Path")]
		public int RelativePathHash { get; set; }

		#region IEquatable<FileItemKey> members

		public bool Equals(FileItemKey other)
		{
			return ReviewRepositoryId == other.ReviewRepositoryId && RelativePathHash == other.RelativePathHash;
		}

		public override int GetHashCode()
		{
			// XOR of both parts, consistent with Equals.
			return ReviewRepositoryId.GetHashCode() ^ RelativePathHash;
		}
		#endregion
	}

}
