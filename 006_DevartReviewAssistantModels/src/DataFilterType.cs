using System.ComponentModel;

namespace Devart.ReviewAssistant.Models
{
    /// <summary>
	/// Вид и порядок отображения групп ревью.
	/// </summary>
	public enum DataFilterType
	{
        /// <summary>
        /// Ревью в которых пользователь берет на себя обязательство принять участие.
        /// </summary>
		[Description("My Reviews")]
		MyReviews,
        /// <summary>
        /// Ревью, на которые пользователь должен дать замечания в первую очередь.
        /// </summary>
		[Description("  To Review")]
		MyToReview,
        /// <summary>
        /// Ревью, на которые пользователю требуется ответить или подтвердить замечания.
        /// </summary>
		[Description("  Response Required")]
		MyResponseRequired,
        /// <summary>
        /// Ревью, на которые пользователю необходимо в первую очередь исправить замечания.
        /// </summary>
		[Description("  Rework Needed")]
		MyToRework,
        /// <summary>
        /// Ревью, которые требуется завершить.
        /// Или которые пользователю необходимо завершить или запросить закрытие.
        /// </summary>
		[Description("  To Close")]
		MyToSummarize,
        /// <summary>
        /// Уже полностью завершённые, но не закрытые ревью.
        /// </summary>
		[Description("  Finished Reviews")]
		MyCompleted,

        /// <summary>
        /// Ревью, на которые подписке пользователь.
        /// Только общий фильтр, не является подфильтрами ролей.
        /// </summary>
		[Description("")]
		ModeratedByMe,
        /// <summary>
        /// Ревью, в которых пользователь выступает как тот кто отправил изменения.
        /// Только общий фильтр, не является подфильтрами ролей.
        /// </summary>
		[Description("")]
		AuthoredByMe,
        /// <summary>
        /// Ревью, в которых пользователь выступает как участник.
        /// Только общий фильтр, не является подфильтрами ролей.
        /// </summary>
		[Description("")]
		ReviewedByMe,


        /// <summary>
        /// Ревью, открытыые сегодня и за последние 3 дня.
        /// </summary>
		[Description("All Reviews")]
		AllReviews,
        /// <summary>
        /// Закрытые за сегодня и последние 2 дня.
        /// </summary>
        [Description("Archive (Recent)")]
		RecentlyClosed,
        /// <summary>
        /// Закрытые за сегодня и последние 2 дня в которых я участвовал.
        /// </summary>
        [Description("  My Archive")]
		MyClosed,
        /// <summary>
        /// Все закрытые ревью.
        /// </summary>
        [Description("  All Archive")]
        AllClosed
   
	}
}
