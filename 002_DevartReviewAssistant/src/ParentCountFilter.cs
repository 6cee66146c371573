/*
 * A view filter that accepts every item, incrementing the inherited FilteredByParentCount counter
 * once for each item checked.
 */
using Devart.ReviewAssistant;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

internal sealed class ParentCountFilter<T> : ViewFilter<T>
    where T : ModelBase<T>, IRowInfoItem, IStorageContextHolder, new()
{
    public ParentCountFilter(ItemsChangeContext<T> context)
        : base(context)
    {
    }

    protected override bool CheckItem(T item)
    {
        FilteredByParentCount++;
        return true;
    }
}
