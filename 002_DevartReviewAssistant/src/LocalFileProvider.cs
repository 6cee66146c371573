/*
 * Lists the files under a root folder, recursing into subfolders and skipping hidden files and
 * folders, and returns each path relative to the root. Denied access while reading the root itself
 * shows an error message and yields null. Such failures deeper down only drop the affected
 * entries.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.View;

namespace Devart.ReviewAssistant
{
	public class LocalFileProvider : IFileProvider
	{
		private string _rootPath;

		public LocalFileProvider(string rootPath)
		{
			_rootPath = rootPath;
		}

		public string[] GetAllFiles()
		{
			List<string> result = new List<string>();

			try
			{
				GetAllFiles(_rootPath, result);
			}
			catch (UnauthorizedAccessException ex)
			{
				MessageWindow.Show(ex.Message, MessageIconType.Error);
				return null;
			}

			return result.ToArray();
		}

		private void GetAllFiles(string rootPath, List<string> filesArray)
		{
			// Subfolders are walked before this folder's own files, so files from a subfolder are
			// added ahead of the root-level files.
			foreach (var directory in Directory.EnumerateDirectories(rootPath, "*", SearchOption.TopDirectoryOnly))
			{
				try
				{
					DirectoryInfo directoryInfo = new DirectoryInfo(directory);
					if ((directoryInfo.Attributes & FileAttributes.Hidden) != 0)
						continue;
				}
				catch
				{
					// An entry whose attributes cannot be read is skipped rather than failing the
					// walk.
					continue;
				}

				try
				{
					// A too-long path or denied access inside a subfolder drops just that
					// subfolder.
					GetAllFiles(directory, filesArray);
				}
				catch (PathTooLongException)
				{ }
				catch (UnauthorizedAccessException)
				{ }
			}

			foreach (var file in Directory.EnumerateFiles(rootPath, "*", SearchOption.TopDirectoryOnly))
			{
				try
				{
					FileInfo fileInfo = new FileInfo(file);
					if ((fileInfo.Attributes & FileAttributes.Hidden) != 0)
						continue;
				}
				catch
				{
					continue;
				}

				filesArray.Add(PathHelper.GetRelativePath(_rootPath, file));
			}
		}
	}
}
