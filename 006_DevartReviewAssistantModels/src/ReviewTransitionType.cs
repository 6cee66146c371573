using System.ComponentModel;

namespace Devart.ReviewAssistant.Models
{
    /// <summary>
    /// Review transitions
    /// </summary>
    public enum ReviewTransitionType
    {
        /// <summary>
        /// Переоткрывает ревью от имени создателя.
        /// </summary>
        [Description("Reopen")]
        Reopen,

        /// <summary>
        /// Переоткрывает ревью от имени пользователя, отменяет надо мной сделанные его действия,
        /// также отменяет всем закрытые обсуждения и замечания.
        /// </summary>
        [Description("Reopen For Me")]
        ReopenForMe,
        
        /// <summary>
        /// Переоткрывает ревью от имени пользователя, отменяет все сделанные действия,
        /// также отменяет всем закрытые замечания.
        /// </summary>
        [Description("Reopen For All")]
        ReopenForAll,

        /// <summary>
        /// Закрывает ревью от имени пользователя.
        /// </summary>
        [Description("Close")]
        Close,

        /// <summary>
        /// Переводит ревью в сотояние Завершено. Действие для автора
        /// </summary>
        [Description("Complete")]
        Complete,

        /// <summary>
        /// Переоткрывает ревью и добавляет запрос ответа на него от имени создателя.
        /// </summary>
        [Description("Reopen Require Response")]
        ReopenRequireResponse,

    }
}
