/*
 * Extends the removal and dirty-state contract with applying or cancelling edits. Applied is a
 * weak event raised when processing finishes successfully, and Canceled one raised when it is
 * cancelled; both carry an entity. Apply takes a flag for applying without notifications, Cancel a
 * flag for a forced cancel, and each returns a bool.
 */
using Devart.Common;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Определяет функциональность, для обработки моделей.
	/// </summary>
	public interface IStorageViewModel<EntityType> : IViewModel<EntityType>
	{
		/// <summary>
		/// Определяет событие, вызываемое в случае, если обработка моделей была успешно закончена.
		/// </summary>
		WeakParamEvent<EntityType> Applied
		{
			get;
		}

		/// <summary>
		/// Определяет событие, вызываемое в случае, если обработка моделей была отменена.
		/// </summary>
		WeakParamEvent<EntityType> Canceled
		{
			get;
		}

		/// <summary>
		/// Отменяет редактирование данных.
		/// </summary>
		/// <param name="forced">Признак принудительной отмены.</param>
		/// <returns></returns>
		bool Cancel(bool forced);

		/// <summary>
		/// Применяет изменения.
		/// </summary>
		/// <param name="isSilentApply">Признак применения без уведомлений.</param>
		/// <returns></returns>
		bool Apply(bool isSilentApply);
	}
}
