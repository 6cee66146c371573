/*
 * Lets an object report validation errors. It exposes the error list, and Validate checks every
 * entry in it, returning true only when all values are correct.
 */
using System.Collections.Generic;

namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Определяет функциональность, необходимую для предоставления информации о возможных ошибках.
	/// </summary>
	public interface ISupportError
	{
		/// <summary>
		/// Ошибки со значением валидности.
		/// </summary>
		IList<EntityViewModelError> Errors
		{
			get;
		}

		/// <summary>
		/// Проверить значения на валидность всех ошибок в колекции.
		/// </summary>
		/// <returns>True если все значения корректны, иначе false.</returns>
		bool Validate();
	}
}
