/*
 * Identifies a selectable item by a string; Equals is true only for another such identifier whose
 * string compares equal under String.Compare.
 */
using System;
namespace Devart.ReviewAssistant
{
	public class StringSelectableItemIdentifier : IEquatable<ISelectableItemIdentifier>, ISelectableItemIdentifier
	{
		public StringSelectableItemIdentifier(string str)
		{
			this.str = str;
		}
		public string String
		{
			get
			{
				return str;
			}
		}

		public bool Equals(ISelectableItemIdentifier other)
		{
			StringSelectableItemIdentifier id = other as StringSelectableItemIdentifier;
			return id != null && String.Compare(id.String, String) == 0;
		}

		readonly string str = String.Empty;
	}
}
