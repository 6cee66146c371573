/*
 * Entity-typed view model contract: a weak Removed event, a settable IsDirty flag with its own
 * change event, and a test for whether an entity belongs.
 */
using Devart.Common;

namespace Devart.ReviewAssistant
{
	public interface IViewModel<EntityType>
	{
		/// <summary>
		/// Событие вызываемое при удалении элементов.
		/// </summary>
		WeakParamEvent<EntityType> Removed
		{
			get;
		}
		
		/// <summary>
		/// Событие вызываемое при изменении признака IsDirty.
		/// </summary>
		WeakEvent IsDirtyChanged
		{
			get;
		}
		
		bool IsDirty
		{
			get; 
			set;
		}

		bool ContainEntity(EntityType entity);
	}
}
