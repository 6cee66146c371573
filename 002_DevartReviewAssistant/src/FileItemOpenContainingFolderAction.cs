/*
 * Shows a single selected review file in Windows Explorer. It checks the argument list, narrows
 * the selection to one file through the view-model change, then checks that file's review
 * repository and its working directory before starting explorer. If the file exists, Explorer
 * opens with it selected; otherwise its folder opens, and if neither exists an error message is
 * shown. Selection and review errors return false, while working-directory and folder errors still
 * return true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Devart.Common;

namespace Devart.ReviewAssistant
{
    public class FileItemOpenContainingFolderAction: ActionBase
    {
        public FileItemOpenContainingFolderAction()
        {
        }

        /// <summary>
        /// The action is always enabled; every check happens when it runs.
        /// </summary>
        protected override bool GetEnabledInternal()
        {
            return true;
        }

        protected override bool PerformActionInternal(params object[] args)
        {
            // Exactly one argument is expected, and it must be a List of FileItemViewModel.
            if (args == null || args.Length != 1)
                throw new ArgumentException();
            List<FileItemViewModel> fileItemViewModels = args[0] as List<FileItemViewModel>;
            if (fileItemViewModels == null)
            {
                View.MessageWindow.Show(Devart.ReviewAssistant.Resources.Strings.ErrorNoFilesSelected, View.MessageIconType.Error);
                return false;
            }
            Change<FileItemViewModel> fileItemViewModel = FileItemViewModel.GetViewModelsChange(fileItemViewModels);
            // A null change, or a change whose New value is null, is reported as a
            // multiple-selection error.
            if (fileItemViewModel == null || fileItemViewModel.New == null)
            {
                View.MessageWindow.Show(Devart.ReviewAssistant.Resources.Strings.ErrorMultipleFilesSelected, View.MessageIconType.Error);
                return false;
            }
            FileItemViewModel fileItemViewModelSelected = fileItemViewModel.New;
            ReviewRepositoryViewModel reviewRepositoryViewModel = fileItemViewModelSelected.ReviewRepositoryViewModel;
            if (reviewRepositoryViewModel == null || reviewRepositoryViewModel.Editable == null)
            {
                View.MessageWindow.Show(Devart.ReviewAssistant.Resources.Strings.ErrorNoReviewSelected, View.MessageIconType.Error);
                return false;
            }
            Devart.ReviewAssistant.Models.Repository repository = reviewRepositoryViewModel.Editable.Repository;
            if (repository == null)
            {
                View.MessageWindow.Show(Devart.ReviewAssistant.Resources.Strings.RepositoryObsolete,View.MessageIconType.Error);
                return false;
            }
            if (String.IsNullOrWhiteSpace(repository.WorkingDirectory))
            {
                View.MessageWindow.Show(String.Format(CultureInfo.InvariantCulture, Devart.ReviewAssistant.Resources.Strings.WorkingDirectoryIsEmpty, repository.Description), View.MessageIconType.Error);
                return true;
            }
            if (File.Exists(fileItemViewModelSelected.FullPath))
            {
                // The "/select," switch makes Explorer open the parent folder with the file
                // highlighted; the quotes keep a path with spaces as one argument.
                string argument = String.Format("/select, \"{0}\"", fileItemViewModelSelected.FullPath);
                // The using block releases the returned Process handle at once, without waiting
                // for Explorer to exit.
                using (Process.Start("explorer.exe", argument)) { }
                return true;
            }
            else if (PathHelper.DirectoryExists(fileItemViewModelSelected.FullDirectory))
            {
                // When the file itself is gone, its directory is opened instead.
                using (Process.Start("explorer.exe", String.Format("\"{0}\"", fileItemViewModelSelected.FullDirectory))) { }
                return true;
            }

            View.MessageWindow.Show(String.Format(CultureInfo.InvariantCulture, Devart.ReviewAssistant.Resources.Strings.FolderPathNotExist, fileItemViewModelSelected.FullDirectory),
                View.MessageIconType.Error);
            return true;
        }
    }
}
