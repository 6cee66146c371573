namespace Devart.ReviewAssistant.Models
{
    /// <summary>
    /// Псевдоподписка.
    /// Содеращит только Id и ссылку на пользователя и ревью.
    /// </summary>
    public interface IParticipantItem: IGuidItem
    {
        /// <summary>
        /// Получает ссылку на пользователя по его Id., если пользователя нет, то NULL.
        /// </summary>
        User User { get; set; }

        /// <summary>
        /// Получает ссылку на ревью по его Id., если ревью нет, то NULL.
        /// </summary>
        Review Review { get; set; }
    }
}
