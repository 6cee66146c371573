/*
 * Pairs a model item with the kind of change made to it; both are set once in the constructor and
 * are read-only afterwards.
 */
using Devart.ReviewAssistant.Models;


namespace Devart.ReviewAssistant.Store
{
	public class ItemChange<T> where T : ModelBase<T>, IRowInfoItem, new()
	{
		private ItemChangeType changeType;
		public ItemChange(T item, ItemChangeType changeType)
		{
			this.ChangeType = changeType;
			this.Item = item;
		}

		public ItemChangeType ChangeType
		{
			get { return changeType; }
			private set { changeType = value; }
		}

		private T item;
		public T Item
		{
			get { return item; }
			private set { item = value; }
		}
	}
}
