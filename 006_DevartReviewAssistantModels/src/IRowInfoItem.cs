namespace Devart.ReviewAssistant.Models
{
    public interface IRowInfoItem: IGuidItem
    {
        RowInfo RowInfo { get; set; }
        /// <summary>
        /// Флаг того, что элемент удалён.
        /// </summary>
        bool IsDeleted { get; set; }
    }
}
