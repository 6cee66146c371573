/*
 * Extends the Id model contract with a settable deleted flag, so implementers carry Id, row info
 * and deletion state.
 */
namespace Devart.ReviewAssistant.Data
{
    public interface IDeletableDataModel : IIdDataModel
    {
        bool IsDeleted { get; set; }
    }
}
