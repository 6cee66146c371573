/*
 * Fixes the item view model of the generic list view model to StorageEntityViewModel of the same
 * entity type.
 */
namespace Devart.ReviewAssistant
{
	using Devart.ReviewAssistant.Models;

	public abstract class StorageEntityListViewModel<EntityType> : StorageEntityListViewModel<EntityType, StorageEntityViewModel<EntityType>>
		where EntityType : ModelBase<EntityType>, IRowInfoItem, IStorageContextHolder, new()
	{
		protected StorageEntityListViewModel()
		{
		}
	}
}
