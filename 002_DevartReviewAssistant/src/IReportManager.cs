using System;

namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Предоставляет функциональность экспорта ревью.
	/// </summary>
	public interface IReportManager
	{
		/// <summary>
		/// Экспортировать ревью
		/// </summary>
		/// <param name="reviewId">Id ревью</param>
		void ExportReview(Guid reviewId);
	}
}
