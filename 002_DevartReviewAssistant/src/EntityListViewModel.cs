/*
 * Shorthand base for entity list view models whose item view model is EntityViewModel<EntityType>.
 */
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
    public abstract class EntityListViewModel<EntityType> : EntityListViewModel<EntityType, EntityViewModel<EntityType>>
        where EntityType : ModelBase<EntityType>, IRowInfoItem, new()
    {
        protected EntityListViewModel() {}
    }
}
