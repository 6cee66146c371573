/*
 * Base class for filters that decide which changed entities a view shows. FilterItems walks the
 * items of the change context given to the constructor, in order, and keeps those that the
 * subclass's CheckItem accepts. Each call returns a new list and leaves the context's list
 * unmodified. FilteredByParentCount is an int that only subclasses can set.
 */
using System.Collections.Generic;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
	public abstract class ViewFilter<EntityType> where EntityType : ModelBase<EntityType>, IRowInfoItem, IStorageContextHolder, new()
	{
		private int filteredByParentCount;
		private readonly ItemsChangeContext<EntityType> changeContext;

		public ViewFilter(ItemsChangeContext<EntityType> changeContext)
		{
			this.changeContext = changeContext;
		}

		public int FilteredByParentCount
		{
			get
			{
				return filteredByParentCount;
			}
			protected set
			{ 
				filteredByParentCount = value;
			}
		}

		protected ItemsChangeContext<EntityType> ChangeContext
		{
			get
			{
				return changeContext;
			}
		}
	
		public List<EntityType> FilterItems()
		{
			IList<EntityType> changedItems = ChangeContext.Items;
			List<EntityType> results = new List<EntityType>();

			foreach (EntityType item in changedItems)
			{
				if (CheckItem(item))
				{
					results.Add(item);
				}
			}

			return results;
		}

		protected abstract bool CheckItem(EntityType item);
	}
}
