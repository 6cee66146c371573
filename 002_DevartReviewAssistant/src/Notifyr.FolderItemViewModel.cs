/*
 * Represents a folder row among a repository's file items and lets the user mark the folder's
 * files as read or unread. Visibility is not stored: it is computed from the file rows in the same
 * repository. The read and unread commands are created lazily and take the target subfolder as
 * their command parameter. The files they act on are the repository's current selection when it
 * has any items. Otherwise they are every file row whose RelativeDirectory equals that parameter.
 * All changes go through UnreadTracker.Instance.FileItems.
 */
using System.Collections.Generic;
using System.Windows.Input;

using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    public class FolderItemViewModel : FileItemViewModelBase
    {
        private readonly string relativeFolderPath;
        private readonly string fullFolderPath;

        private ICommand markFolderAsReadCommand;
        private ICommand markFolderAsUnreadCommand;

        public FolderItemViewModel(ReviewRepositoryViewModel reviewRepositoryViewModel, string fullFolderPath, string relativeFolderPath)
            : base(true, reviewRepositoryViewModel)
        {
            this.fullFolderPath = fullFolderPath;
            this.relativeFolderPath = relativeFolderPath;
        }


        public string RelativeFolderPath => relativeFolderPath;

        public string FullFolderPath => fullFolderPath;

        /// <summary>
        /// Visible while at least one FileItemViewModel with the same RelativeDirectory is visible.
        /// All file rows are scanned on each read. The setter ignores the value.
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                foreach (var baseModel in ReviewRepositoryViewModel.FileItemViewModels)
                {
                    var fileModel = baseModel as FileItemViewModel;
                    if (fileModel != null && fileModel.RelativeDirectory == RelativeFolderPath &&
                        fileModel.IsVisible)
                        return true;
                }
                return false;
            }
            set
            {
            }
        }

        public ICommand MarkFolderAsReadCommand
        {
            get
            {
                if (this.markFolderAsReadCommand == null)
                    this.markFolderAsReadCommand = new DelegateCommand(CanMarkFolderAsRead, MarkFolderAsRead);
                return this.markFolderAsReadCommand;
            }
        }

        public ICommand MarkFolderAsUnreadCommand
        {
            get
            {
                if (this.markFolderAsUnreadCommand == null)
                    this.markFolderAsUnreadCommand = new DelegateCommand(CanMarkFolderAsUnread, a => ChangeFolderFilesReadingStatus(a as string, false));
                return this.markFolderAsUnreadCommand;
            }
        }

        /// <summary>
        /// True as soon as one file is not yet in the target state. Example: three files that are
        /// all read disable mark-as-read and enable mark-as-unread. An empty file list disables
        /// both commands.
        /// </summary>
        private bool CanMarkFolderMarkedAs(string subfolder, bool read)
        {
            foreach (var fi in GetModelsToMark(subfolder))
            {
                if (UnreadTracker.Instance.FileItems.IsRead(fi) != read)
                    return true;
            }
            return false;
        }

        private void ChangeFolderFilesReadingStatus(string subfolder, bool read)
        {
            var fileItems = GetModelsToMark(subfolder);
            // EndUpdate sits in finally, so the BeginUpdate bracket is closed even if marking a
            // file throws partway through the list.
            UnreadTracker.Instance.BeginUpdate();
            try
            {
                foreach (var fi in fileItems)
                {
                    if (read)
                        UnreadTracker.Instance.FileItems.MarkAsRead(fi);
                    else
                        UnreadTracker.Instance.FileItems.MarkAsUnread(fi);
                }
            }
            finally
            {
                UnreadTracker.Instance.EndUpdate();
            }
        }

        private List<FileItem> GetModelsToMark(string subFolder)
        {
            // A non-empty selection overrides the subfolder. With two files selected elsewhere,
            // marking a folder changes only those two files.
            var selectedItems = ReviewRepositoryViewModel.SelectedItems;
            if (selectedItems != null && selectedItems.Count > 0)
                return selectedItems.ConvertAll(y => y.Model);
            else
            {
                var fileItems = ReviewRepositoryViewModel.FileItemViewModels;
                List<FileItem> modelsToMark = new List<FileItem>();
                foreach (var fi in fileItems)
                {
                    var fm = fi as FileItemViewModel;
                    if (fm != null && fm.RelativeDirectory == subFolder)
                        modelsToMark.Add(fm.Model);
                }
                return modelsToMark;
            }
        }

        private bool CanMarkFolderAsRead(object arg)
        {
            return CanMarkFolderMarkedAs(arg as string, true);
        }

        private void MarkFolderAsRead(object arg)
        {
            ChangeFolderFilesReadingStatus(arg as string, true);
        }

        private bool CanMarkFolderAsUnread(object arg)
        {
            return CanMarkFolderMarkedAs(arg as string, false);
        }
    }
}
