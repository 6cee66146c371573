using System;
using Devart.Common;

namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Предоставляет функциональность для работы с файлами, открытыми в редакторе.
	/// </summary>
	public interface IDocumentObserver
	{
		/// <summary>
		/// Событие вызываемое при показе документа.
		/// </summary>
		event ParamEventHandler<string> FileShown;
		
		/// <summary>
		/// Событие вызываемое когда в наборе открытых файлов происходят какие-либо изменения.
		/// </summary>
		event EventHandler OpenDocumentsChanged;

		/// <summary>
		/// Проверяет, открыт ли файл с указанным путем.
		/// </summary>
		/// <param name="filePath">Путь к файлу.</param>
		/// <returns>true - если файл с указанным путем открыт, false - в противном случае.</returns>
		bool IsFileOpen(string filePath);

		/// <summary>
		/// Показывает файл с указанным путем.
		/// </summary>
		/// <param name="filePath">Путь к файлу.</param>
		bool ShowFile(string filePath);

		/// <summary>
		/// Проверяет, доступен ли указанный документ.
		/// </summary>
		/// <param name="filePath">Путь к файлу.</param>
		bool IsDocumentAccessible(string filePath);

		/// <summary>
		/// Закрывает все документы, открытые в редакторе.
		/// </summary>
		void CloseAllDocuments();

		/// <summary>
		/// Указывает, есть ли открытый редактор для бинарного файла указанного пути.
		/// </summary>
		/// <param name="filePath">Путь к файлу.</param>
		/// <returns>True, если открыт редактор для бинарного файла указанного пути, иначе - false.</returns>
		bool HasVsEditorForBinaryFile(string filePath);
	}
}
