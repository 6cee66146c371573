/*
 * Carries a batch of item changes to event handlers, with lookups by index and by change type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Devart.ReviewAssistant.Models;


namespace Devart.ReviewAssistant.Store
{
	public class ItemChangesEventArgs<T> : EventArgs where T : ModelBase<T>, IRowInfoItem, new()
	{
		private readonly ItemChange<T>[] changes;

		internal ItemChangesEventArgs(params ItemChange<T>[] changes)
		{
			// An explicit null array throws, while calling with no arguments gives an empty batch
			// in which HasAnyChange is false.
			if (changes == null)
				throw new ArgumentNullException("changes");

			this.changes = changes;
		}

		public IEnumerable<ItemChange<T>> Changes
		{
			get { return this.changes; }
		}

		public int Count
		{
			get { return this.changes.Length; }
		}

		public bool HasAnyChange
		{
			get { return this.changes.Length > 0; }
		}

		public ItemChange<T> this[int index]
		{
			get { return this.changes[index]; }
		}

		public IEnumerable<ItemChange<T>> GetChanges(params ItemChangeType[] changeTypes)
		{
			// Lazy filter: a change is yielded when its type is among those given, so passing no
			// types yields nothing.
			foreach (ItemChange<T> change in this.changes)
				if (Array.IndexOf(changeTypes, change.ChangeType) >= 0)
					yield return change;
		}

		public bool HasChanges(params ItemChangeType[] changeTypes)
		{
			// Returns on the first match without scanning the rest.
			foreach (ItemChange<T> change in GetChanges(changeTypes))
				return true;
			return false;
		}
	}
}
