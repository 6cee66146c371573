/*
 * Orders items with null first, then items the change context reports as new, then the rest.
 */
using System.Collections.Generic;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public abstract class ItemsComparer<T> : IComparer<T>
		where T : ModelBase<T>, IRowInfoItem, IStorageContextHolder, new()
	{
		protected abstract ItemsChangeContext<T> ChangeContext { get; }

		protected ItemsComparer()
		{
		}

		public virtual int Compare(T x, T y)
		{
			if (x == null)
			{
				if (y != null)
				{
					return -1;
				}
				return 0;
			}
			if (y == null)
			{
				return 1;
			}
			// The arguments are swapped because false sorts below true, so a new x against an old
			// y gives -1.
			return ChangeContext.IsItemNew(y.Id).CompareTo(ChangeContext.IsItemNew(x.Id));
		}
	}
}
