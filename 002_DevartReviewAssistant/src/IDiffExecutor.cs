using Devart.Common;

namespace Devart.ReviewAssistant
{
	/// <summary>
	/// Предоставляет функциональность для работы с различными diff-application'ами
	/// </summary>
	public interface IDiffExecutor
	{
		/// <summary>
		///  Событие вызываемое при отображении diff-view.
		/// </summary>
		event ParamEventHandler<RepositoryFileInfo, RepositoryFileInfo> DiffShown;


		/// <summary>
		/// Показать DiffView
		/// </summary>
		/// <param name="diffTitle">Заголовок diff-представления</param>
		/// <param name="baseFile">Файл original</param>
		/// <param name="file">Файл modified</param>
		void ShowDiff(string diffTitle, RepositoryFileInfo baseFile, RepositoryFileInfo file);


		/// <summary>
		/// Закрывает все документы, которые не были изменены, т.е. документы, которые имеют одинаковое содержимое с родительской ревизией. 
		/// </summary>
		void CloseUnmodifiedComparisons();


		/// <summary>
		/// Указывает, установлен ли Code Compare IPC.
		/// </summary>
		/// <returns>True, если установлен Code Compare IPC. В противном случае - False.</returns>
		bool IsCodeCompareVsIpcInstalled();
	}
}
