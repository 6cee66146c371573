using System.Windows.Media.Imaging;

namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Определяет методы и свойства, необходимые для получениея определенных ресурсов.
	/// </summary>
	public interface IResourceManager
	{
		/// <summary>
		/// Возвращает суффикс ресурса.
		/// </summary>
		int GetResourcesSuffix();

		/// <summary>
		/// Возвращает версию Visual Studio.
		/// </summary>
		int GetVsVersion();

		/// <summary>
		/// Возвращает редакцию Visual Studio.
		/// </summary>
		string GetEnvironmentEdition();

		/// <summary>
		/// Создает bitmap для данного imageData и указанного фона.
		/// </summary>
		BitmapSource CreateBitmap(ImageData imageData, int currentImageBackground);

		/// <summary>
		/// Хранит значения кистей, необходимых для установки цвета фона и рамки кнопок.
		/// </summary>
		IVsBrushesStorage VsBrushesStorage { get; }

		/// <summary>
		/// Возвращает ключ настроек Visual Studio в Registry.
		/// </summary>
		/// <returns>Ключ из Registry.</returns>
		string GetVsSettingsRegistryKey();
	}
}
