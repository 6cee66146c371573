namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Определяет интерфейс для управления внешним видом
	/// </summary>
	public interface IBarManager
	{
		/// <summary>
		/// Обновление режима отображения 
		/// </summary>
		void UpdateView();
	}
}
