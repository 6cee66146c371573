/*
 * Stores a stamp and a read state for an item, and compares two states by both.
 */
using System;
using System.ComponentModel;
using Devart.ReviewAssistant.Common;


namespace Devart.ReviewAssistant.Store
{
	public class ItemReadState<TStamp> : IEquatable<ItemReadState<TStamp>> where TStamp : IEquatable<TStamp>
	{
		public ItemReadState()
		{
		}

		/// <summary>
		/// Alias of Stamp. XmlSerializer honours ShouldSerializeDate returning false, so Date is
		/// never written, but a Date element being read still fills Stamp.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public TStamp Date
		{
			get { return Stamp; }
			set { Stamp = value; }
		}

		public TStamp Stamp { get; set; }

		public ReadState ReadState { get; set; }

		#region Serialization

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool ShouldSerializeDate()
		{
			return false;
		}
		#endregion

		#region IEquatable<ItemReadState<TStamp>> members

		public bool Equals(ItemReadState<TStamp> other)
		{
			return this.Stamp.Equals(other.Stamp) && this.ReadState == other.ReadState;
		}
		#endregion
	}

}
