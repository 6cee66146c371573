/*
 * Looks up one model item of a given type by its Guid.
 */
using System;

namespace Devart.ReviewAssistant.Models
{
    public interface IItemsContext<TModel>  where TModel : ModelBase<TModel>, IRowInfoItem, new()
    {
        TModel GetItemById(Guid id);
    }
}
