/*
 * The root of this interface chain: any model that exposes a settable RowInfo value, which every
 * Id and deletable model inherits.
 */
namespace Devart.ReviewAssistant.Data
{
    public interface IRowInfoDataModel
    {
        RowInfo RowInfo { get; set; }
    }
}
