/*
 * Modal dialog for picking one of several running command handlers identified by PipeIdentifier.
 * SelectCommandHandler creates the dialog, fills its list with one item per handler whose process
 * can still be found, labelled with that process's main window title and sorted by title, then
 * shows it. Confirming returns the selected item's identifier; any other close throws
 * OperationCanceledException, so callers must catch it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Devart.Common.Ipc;

namespace Devart.ReviewAssistant.Common
{
	public partial class SelectProgramDialog
	{
		private SelectProgramDialog()
		{
			InitializeComponent();
		}

		public static PipeIdentifier SelectCommandHandler(IList<PipeIdentifier> activeCommandHandlers)
		{
			var dialog = new SelectProgramDialog();
			dialog.FillListView(activeCommandHandlers);

			// ShowDialog returns a nullable bool that is false when the dialog closes without
			// DialogResult being set, so only the Open button or a double-click on an item reaches
			// this branch.
			if (dialog.ShowDialog().Value)
			{
				if (dialog.OpenProgramsListBox.SelectedItem != null)
				{
					return ((OpenProgramsListBoxItem)dialog.OpenProgramsListBox.SelectedItem).Identifier;
				}

				// A confirmed dialog with nothing selected is treated as an invalid state, not as
				// a cancel.
				throw new InvalidOperationException();
			}
			else
			{
				throw new OperationCanceledException();
			}
		}

		private void FillListView(IList<PipeIdentifier> activeCommandHandlers)
		{
			var buffer = new List<OpenProgramsListBoxItem>();
			foreach (var handler in activeCommandHandlers)
			{
				var item = new OpenProgramsListBoxItem();
				item.SetOpenedProgramIdentifier(handler);

				Process process;
				// A handler whose process has exited or cannot be queried is left out of the list.
				try
				{
					process = Process.GetProcessById(handler.ProcessId);
				}
				catch (InvalidOperationException)
				{
					continue;
				}
				catch (ArgumentException)
				{
					continue;
				}

				// The Process is disposed right after reading the title; only the string stays in
				// the item.
				using (process)
				{
					item.Content = process.MainWindowTitle;
				}
				buffer.Add(item);
			}

			buffer.Sort(delegate(OpenProgramsListBoxItem a, OpenProgramsListBoxItem b)
			{
				// Culture-aware, case-sensitive order by title; an empty title, as for a process
				// without a main window, sorts first.
				return string.Compare(a.Content.ToString(), b.Content.ToString(), false, CultureInfo.CurrentCulture);
			});

			OpenProgramsListBox.ItemsSource = buffer;
		}

		private void OpenButtonClick(object sender, RoutedEventArgs e)
		{
			DialogResult = true;
		}

		private void OpenProgramsListBoxMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (OpenProgramsListBox.SelectedItem != null)
			{
				DialogResult = true;
			}
		}

		private void OpenProgramsListBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			OpenButton.IsEnabled = OpenProgramsListBox.SelectedItem != null;
		}

		private sealed class OpenProgramsListBoxItem : ListBoxItem
		{
			/// <summary>
			/// Kept beside Content so the item carries the handler identity while only the window
			/// title is shown.
			/// </summary>
			private PipeIdentifier identifier;

			public override string ToString()
			{
				return Content.ToString();
			}

			public PipeIdentifier Identifier
			{
				get { return identifier; }
			}

			public void SetOpenedProgramIdentifier(PipeIdentifier identifier)
			{
				this.identifier = identifier;
			}
		}
	}
}
