/*
 * Names an IPC pipe by joining a prefix, a listener type number, a process id and a GUID with
 * dots, and turns such a name back into an identifier; equality and hashing use the GUID alone.
 */
using System;
using System.Diagnostics;

namespace Devart.Common.Ipc
{
	[CLSCompliant(true)]
	public class PipeIdentifier : IEquatable<PipeIdentifier>
	{
		public Guid guid;

		ListenerType listenerType;
		int process;
		string prefix;

		PipeIdentifier() { }
		
		public ListenerType ListenerType => listenerType;

		public Guid Guid
		{
			get { return guid; }
		}
		
		public int ProcessId => process;

		/// <summary>
		/// For example, prefix "P", type 1 and process 4242 give "P.1.4242." followed by the GUID
		/// in hyphenated form.
		/// </summary>
		public string PipeName => $"{prefix}.{(int)ListenerType}.{ProcessId}.{Guid}";

		public static PipeIdentifier Create(string aPipePrefix, ListenerType listenerType)
		{
			return new PipeIdentifier()
			{
				prefix = aPipePrefix,
				listenerType = listenerType,
				process = Process.GetCurrentProcess().Id,
				guid = Guid.NewGuid()
			};
		}

		public static PipeIdentifier Parse(string aPipePrefix, string text)
		{
			if (!string.IsNullOrEmpty(text))
			{
				string[] lexemes = text.Split(new []{'.'});

				// The name must have exactly four dot-separated parts and a matching prefix, so a
				// prefix that contains a dot never parses; a bad number or GUID returns null
				// instead of throwing.
				if (lexemes.Length == 4 && lexemes[0] == aPipePrefix)
				{
					try
					{
						return new PipeIdentifier()
						{
							prefix = aPipePrefix,
							listenerType = (ListenerType)int.Parse(lexemes[1]),
							process = int.Parse(lexemes[2]),
							guid = new Guid(lexemes[3])
						};
					}
					catch (FormatException)
					{
					}
					catch (OverflowException)
					{
					}
				}
			}
			return null;
		}

		public override string ToString()
		{
			return this.PipeName;
		}
		
		public override int GetHashCode()
		{
			return this.Guid.GetHashCode();
		}
		
		public override bool Equals(object obj)
		{
			return Equals(obj as PipeIdentifier);
		}
		
		public bool Equals(PipeIdentifier other)
		{
			return other != null && other.Guid == this.Guid;
		}
	}
}
