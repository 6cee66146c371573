/*
 * Opens a link through the shell and shows an error message when that fails.
 */
using System;
using System.Diagnostics;

using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
	public static class MiscUtils
	{
		public static void OpenLink(string link)
		{
			try
			{
				Process.Start(link);
			}
			catch(Exception ex)
			{
				var win32Ex = ex as System.ComponentModel.Win32Exception;
				// Non-Win32 failures and Win32 failures with this one error code are reported; any
				// other Win32 failure is ignored silently.
				if (win32Ex == null || win32Ex.ErrorCode == -2147467259)
					MessageWindow.Show(DataModelNames.BrowserErrorText, MessageIconType.Error, ex.Message);
			}
		}
	}
}
