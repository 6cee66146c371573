using System;
using System.IO;

namespace Devart.ReviewAssistant.Common
{
	/// <summary>
	/// Provides a set of methods for working with binary files.
	/// </summary>
	public static class BinaryHelper
	{
		#region Methods

		#region IsFileBinary
		/// <summary>
		/// Determines whether the specified file is a binary.
		/// </summary>
		/// <param name="filePath">The file to test.</param>
		/// <returns>
		/// 	<c>true</c> if file located by <paramref name="filePath"/> is a binary; otherwise, <c>false</c>.
		/// </returns>
		public static bool IsFileBinary(string filePath)
		{
			if (!File.Exists(filePath))
				throw new FileNotFoundException("File not found.", filePath);

			using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader reader = new StreamReader(stream, true))
			{
				return IsStreamBinary(reader);
			}
		}
		#endregion IsFileBinary

		#region IsStreamBinary
		/// <summary>
		/// Determines whether the stream contains any binary character.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns><c>true</c> if the stream contains any binary character; otherwise, <c>false</c>.</returns>
		public static bool IsStreamBinary(TextReader stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			// Examine the characters for runs of 0x00 bytes and control characters.
			int currZeroBytesCountInRow = 0;
			int character;
			while ((character = stream.Read()) != -1)
			{
				if (character == 0)
				{
					if (currZeroBytesCountInRow == 4)
						return true;

					currZeroBytesCountInRow++;
				}
				else
				{
					currZeroBytesCountInRow = 0;
					if ((character > 0 && character < 8) || (character > 13 && character < 26))
						return true;
				}
			}
			return false;
		}
		#endregion IsStreamBinary
		#endregion Methods
	}
}
