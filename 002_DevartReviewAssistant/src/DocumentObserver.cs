/*
 * Tracks items whose files may be open in the editor and raises FileClosed when an observed file
 * is closed. Observe puts each item in observedDocuments if its file is open now, or in
 * openedDocuments if it is not open yet. On each change in open documents, items whose file has
 * opened are promoted. Items whose file has closed are then removed and reported.
 */
using System;
using System.Collections.Generic;
using Devart.Common;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant
{
	/// <summary>
	/// This is an abstract utility class for observing the opening and closing of file documents.
	/// </summary>
	public abstract class DocumentObserver<T> : IDisposable
	{
		/// <summary>
		/// Items waiting for their file to open; they stay here until it does.
		/// </summary>
		private List<T> openedDocuments;
		private List<T> observedDocuments;

		protected DocumentObserver()
		{
			GlobalServiceProvider.GetService<IDocumentObserver>().OpenDocumentsChanged += OnOpenedDocumentsChanged;
			openedDocuments = new List<T>();
			observedDocuments = new List<T>();
		}

		public event ParamEventHandler<T> FileClosed;

		public void Observe(T fileItem)
		{
			string filePath = GetFilePath(fileItem);
			if (IsFileOpen(filePath))
			{
				// No duplicate check: an item observed twice is held twice and reported once per
				// copy.
				observedDocuments.Add(fileItem);
			}
			else
			{
				this.openedDocuments.Add(fileItem);
			}
		}

		public bool Contains(T item)
		{
			return observedDocuments.Contains(item) || openedDocuments.Contains(item);
		}

		public void Dispose()
		{
			try
			{
				GlobalServiceProvider.GetService<IDocumentObserver>().OpenDocumentsChanged -= OnOpenedDocumentsChanged;
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
				throw;
			}
		}

		protected abstract string GetFilePath(T item);

		private void OnOpenedDocumentsChanged(object sender, EventArgs e)
		{
			try
			{
				HandleOpenChanged();
			}
			catch (Exception ex)
			{
				var opFailedSvc = GlobalServiceProvider.GetService<IOperationFailedProvider>();
				if (opFailedSvc != null)
				{
					// Errors are reported only if the operation-failed service is available;
					// otherwise they are swallowed.
					opFailedSvc.HandleException(ex, string.Format(Resources.Strings.DocumentObserverOpenChangedExceptionFormat, typeof(T).Name));
				}
			}
		}

		internal bool IsFileOpen(string path)
		{
			return GlobalServiceProvider.GetService<IDocumentObserver>().IsFileOpen(path);
		}

		private void HandleOpenChanged()
		{
			for (int i = 0; i < openedDocuments.Count; )
			{
				string filePath = GetFilePath(openedDocuments[i]);
				if (IsFileOpen(filePath))
				{
					observedDocuments.Add(openedDocuments[i]);
					openedDocuments.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}

			// Runs after promotion, so items that just opened are checked too and stay because
			// their file is open.
			for (int i = 0; i < observedDocuments.Count; )
			{
				T fileItem = observedDocuments[i];
				string filePath = GetFilePath(fileItem);
				if (!IsFileOpen(filePath))
				{
					observedDocuments.RemoveAt(i);
					OnFileClosed(fileItem);
				}
				else
				{
					i++;
				}
			}
		}

		private void OnFileClosed(T item)
		{
			if (FileClosed != null)
				FileClosed(this, ParamEventArgs.From(item));
		}
	}
}
