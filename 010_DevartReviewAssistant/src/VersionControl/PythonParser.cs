using System;
using System.Collections.Generic;
using System.Text;

namespace Devart.ReviewAssistant.VersionControl
{
	/// <summary>
	/// PythonParser class is used to parse output of Perforce marshalled tagged output.
	/// </summary>
	public static class PythonParser
	{
		/// <summary>
		/// Parses input byte array and outputs python objects.
		/// </summary>
		/// <param name="byteArray">Input byte array.</param>
		/// <param name="useUtf8">If true, UTF-8 encoding is used to parse the byte array else settigs of the current workstation is used.</param>
		/// <returns><see cref="PythonDictionary"/>s.</returns>
		public static IList<PythonDictionary> Parser(byte[] byteArray, bool useUtf8)
		{
			Encoding encoding = useUtf8 ? Encoding.UTF8 : Encoding.Default;

			if (byteArray == null || byteArray.Length < 3 || byteArray[1] != (byte)'s')
				return null;

			IList<PythonDictionary> result = new List<PythonDictionary>();
			int cursor = 0;
			PythonDictionary item = null;
			string name = null;

			while (cursor < byteArray.Length)
			{
				if (byteArray[cursor] == (byte)'{') //start new dictionary
				{
					item = new PythonDictionary();
					++cursor;
				}
				else if (byteArray[cursor] == (byte)'0') //end current dictionary
				{
					result.Add(item);
					item = null;
					++cursor;
				}
				else if (byteArray[cursor] == (byte)'s')//string type
				{
					if (cursor + 5 >= byteArray.Length)
						break;
					int length = BitConverter.ToInt32(byteArray, cursor + 1);
					cursor = cursor + 5;
					if (cursor + length >= byteArray.Length)
						break;
					string currentParameter = encoding.GetString(byteArray, cursor, length);
					cursor = cursor + length;
					if (name == null)
						name = currentParameter;
					else //pair finished
					{
						if (name.Length > 0)
						{
							item[name] = currentParameter;

							if (name == "data")
							{
								string stat;
								item.TryGetValue("code", out stat);
								if (stat == "error")
								{
									throw new VCException(currentParameter);
								}
							}
						}
						name = null;
					}

				}
				else
					break;
			}
			return result;
		}
	}

}
