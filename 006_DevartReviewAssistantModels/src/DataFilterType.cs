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
        AllClosed,

        // Other names callers use for the same filters.
        [Description("My Reviews")]
        Mine = MyReviews,
        [Description("My Reviews")]
        Status = MyReviews,
        [Description("My Reviews")]
        ReviewsToPerform = MyReviews,
        [Description("My Reviews")]
        ModerateActiveComments = MyReviews,
        [Description("  To Review")]
        MyReviewsReview = MyToReview,
        [Description("  Response Required")]
        MyReviewsResponse = MyResponseRequired,
        [Description("  Rework Needed")]
        MyReviewsRework = MyToRework,
        [Description("  To Close")]
        MyReviewsFinish = MyToSummarize,
        [Description("  Finished Reviews")]
        MyReviewsFinished = MyCompleted,
        [Description("")]
        ModeratedReviews = ModeratedByMe,
        [Description("")]
        AuthoredReviews = AuthoredByMe,
        [Description("")]
        ReviewedReviews = ReviewedByMe,
        [Description("All Reviews")]
        All = AllReviews,
        [Description("All Reviews")]
        ReviewsByProject = AllReviews,
        [Description("All Reviews")]
        LastReviews = AllReviews,
        [Description("All Reviews")]
        AnyActiveComments = AllReviews,
        // The archive filters. MarkersManager shows closed comments only under these three, and
        // Storage skips the automatic refresh for them.
        [Description("Archive (Recent)")]
        Canceled = RecentlyClosed,
        [Description("Archive (Recent)")]
        NotClosedNotDraft = RecentlyClosed,
        [Description("Archive (Recent)")]
        ToLatest = RecentlyClosed,
        [Description("  My Archive")]
        Rejected = MyClosed,
        [Description("  My Archive")]
        HandledReviews = MyClosed,
        [Description("  My Archive")]
        NotClosedByUser = MyClosed,
        [Description("  My Archive")]
        ByPreviousRevision = MyClosed,
        [Description("  My Archive")]
        ModerateResolvedComments = MyClosed,
        [Description("  All Archive")]
        Closed = AllClosed,
        [Description("  All Archive")]
        ClosedReviews = AllClosed,
        [Description("  All Archive")]
        NotClosed = AllClosed,
        [Description("  All Archive")]
        ByRevision = AllClosed,
        [Description("  All Archive")]
        AnyResolvedComments = AllClosed
   
	}
}
