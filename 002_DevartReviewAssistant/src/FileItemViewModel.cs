using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.Resources;

namespace Devart.ReviewAssistant
{
    public class FileItemViewModel : FileItemViewModelBase
    {
        private readonly FileItem fileItem;
        private ICommand performReviewOperationCommand;
        private ICommand markAsReadCommand;
        private ICommand markAsUnreadCommand;
        private ICommand addFileCommentCommand;
        private ICommand openContainingFolderCommand;
        private ICommand copyFullPathCommand;
        // Keep the actual change type to avoid recalculations.
        private FileItemOperation changeType;

        public FileItemViewModel(ReviewRepositoryViewModel reviewRepositoryViewModel, FileItem fileItem) :
            base(false, reviewRepositoryViewModel)
        {
            if (fileItem == null)
                throw new ArgumentNullException("fileItem");
            this.fileItem = fileItem;
            this.changeType = fileItem.Operation;
            UnreadTracker.Instance.FileItems.IsReadChanged += FileItemReadStateChanged;
        }

        public Guid Id
        {
            get
            {
                return this.fileItem.Id;
            }
        }

        /// <summary>
        /// Gets the encapsulated FileItem business model object.
        /// </summary>
        public FileItem Model
        {
            get
            {
                return this.fileItem;
            }
        }

        /// <summary>
        /// Gets a full file path.
        /// </summary>
        public string FullPath
        {
            get
            {
                if (ReviewRepository == null || ReviewRepository.Repository == null || String.IsNullOrEmpty(ReviewRepository.Repository.WorkingDirectory))
                    return fileItem.RelativePath;
                return PathHelper.GetAbsolutePath(ReviewRepository.Repository.WorkingDirectory, fileItem.RelativePath);
            }
        }

        /// <summary>
        /// Gets a full old file path.
        /// </summary>
        public string FullOldPath
        {
            get
            {
                if (ReviewRepository == null || ReviewRepository.Repository == null || String.IsNullOrEmpty(ReviewRepository.Repository.WorkingDirectory))
                    return fileItem.OldRelativePath;
                return PathHelper.GetAbsolutePath(ReviewRepository.Repository.WorkingDirectory, fileItem.OldRelativePath);
            }
        }

        /// <summary>
        /// Gets a file path relative to the repository's working directory.
        /// </summary>
        public string RelativePath
        {
            get
            {
                return fileItem.RelativePath;
            }
        }

        /// <summary>
        /// Gets an old file path relative to the repository's working directory.
        /// </summary>
        public string OldRelativePath
        {
            get
            {
                return fileItem.OldRelativePath;
            }
        }

        /// <summary>
        /// Gets the file name of the file item.
        /// </summary>
        public string FileName
        {
            get
            {
                return PathHelper.GetLastPart(fileItem.RelativePath);
            }
        }

        /// <summary>
        /// Gets the old file name (if the item has been renamed).
        /// </summary>
        public string OldFileName
        {
            get
            {
                if (String.IsNullOrEmpty(this.OldRelativePath))
                    return null;
                return String.Format("({0})", PathHelper.GetShortOldRelativeFilePath(this.RelativePath, this.OldRelativePath));
            }
        }

        /// <summary>
        /// Gets or sets a flag which indicates whether the file item is read.
        /// </summary>
        public bool IsRead
        {
            get
            {
                return !ReviewRepositoryViewModel.IsReviewer || UnreadTracker.Instance.FileItems.IsRead(this.fileItem);
            }
            set
            {
                ICollection<FileItemViewModel> selectedItems = this.ReviewRepositoryViewModel.SelectedItems;
                if (selectedItems == null || selectedItems.Count == 0)
                    return;
                UnreadTracker.Instance.BeginUpdate();
                try
                {
                    if (value)
                    {
                        foreach (FileItemViewModel selectedItem in selectedItems)
                            UnreadTracker.Instance.FileItems.MarkAsRead(selectedItem.fileItem);
                    }
                    else
                    {
                        foreach (FileItemViewModel selectedItem in selectedItems)
                            UnreadTracker.Instance.FileItems.MarkAsUnread(selectedItem.fileItem);
                    }
                }
                finally { UnreadTracker.Instance.EndUpdate(); }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the file is added, removed or modified.
        /// </summary>
        public FileItemOperation ChangeType
        {
            get
            {
                return changeType;
            }
            set
            {
                changeType = value;
            }
        }

        #region Commands

        /// <summary>
        /// Performs a command associated with one of the visible item operations direct compare, left / right compare, open left / right version and open working copy.
        /// </summary>
        public ICommand PerformReviewOperationCommand
        {
            get
            {
                if (this.performReviewOperationCommand == null)
                    this.performReviewOperationCommand = new DelegateCommand(delegate(object parameter)
                    {
                        if (this.ReviewRepositoryViewModel.Editable == null)
                            throw new InvalidOperationException("FileItemViewModel.CommandExecute(): this.ReviewRepositoryViewModel.Editable == null");
                        if (this.ReviewRepositoryViewModel.Editable.Repository == null)
                            throw new InvalidOperationException("Repository for review \"{this.ReviewViewModel.Review.Name}\" not found.");
                        if (this.ReviewRepositoryViewModel.Editable.Repository.Info == null)
                            throw new InvalidOperationException("Repository connection info not found.");

                        FileItemReviewOperation fileItemReviewOperation = FileItemReviewOperation.Default;
                        if (parameter is FileItemReviewOperation)
                            fileItemReviewOperation = (FileItemReviewOperation)parameter;

                        if (this.ReviewRepositoryViewModel.Editable.Repository.Info.Type == RepositoryType.None)
                            fileItemReviewOperation = FileItemReviewOperation.OpenWorkingCopy;

                        FileItemOpenAction action = GetOperationAction(fileItemReviewOperation);
                        if (action == null)
                            throw new InvalidOperationException(@"Failure to certain FileItemOpenAction for: " + fileItemReviewOperation.ToString());

                        if (this.ReviewRepositoryViewModel.SelectedItems.Count == 0)
                            action.Execute(new List<FileItemViewModel>() { this });
                        else
                            action.Execute(this.ReviewRepositoryViewModel.SelectedItems);
                    });
                return this.performReviewOperationCommand;
            }
        }

        /// <summary>
        /// A command to toggle read/unread state of the item
        /// </summary>
        public ICommand MarkAsReadCommand
        {
            get
            {
                if (this.markAsReadCommand == null)
                    this.markAsReadCommand = new DelegateCommand(() =>
                    {
                        return HasUnreadItem(true);
                    }, () =>
                    {
                        IsRead = true;
                    });
                return markAsReadCommand;
            }
        }

        /// <summary>
        /// A command to toggle read/unread state of the item
        /// </summary>
        public ICommand MarkAsUnreadCommand
        {
            get
            {
                if (this.markAsUnreadCommand == null)
                    this.markAsUnreadCommand = new DelegateCommand(() =>
                    {
                        return HasUnreadItem(false);
                    }, () =>
                    {
                        IsRead = false;
                    });
                return markAsUnreadCommand;
            }
        }

        /// <summary>
        /// Gets a flag which indicates whether a one can attach comments to the file item
        /// (i.e. the review published).
        /// </summary>
        public ICommand AddFileCommentCommand
        {
            get
            {
                if (this.addFileCommentCommand == null)
                    this.addFileCommentCommand = new DelegateCommand(delegate()
                    {
                        return ActionsManager.Get<OpenNewCommentFileAction>().Enabled;
                    }, delegate
                    {
                        this.IsRead = ActionsManager.Get<OpenNewCommentFileAction>().Execute(this.ReviewRepositoryViewModel.SelectedItems);
                    });
                return this.addFileCommentCommand;
            }
        }

        /// <summary>
        /// Opens containing file folder in Explorer. 
        /// </summary>
        public ICommand OpenContainingFolderCommand
        {
            get
            {
                if (this.openContainingFolderCommand == null)
                    this.openContainingFolderCommand = new DelegateCommand(OpenContainingFolder);
                return this.openContainingFolderCommand;
            }
        }

        /// <summary>
        /// A command to copy item full name to the clipboard.
        /// </summary>
        /// <value>Will never return null.</value>
        public ICommand CopyFullPathCommand
        {
            get
            {
                if (this.copyFullPathCommand == null)
                    this.copyFullPathCommand = new DelegateCommand(() =>
                    {
                        Change<FileItemViewModel> singleFileItemChange = GetViewModelsChange(this.ReviewRepositoryViewModel.SelectedItems);
                        if (singleFileItemChange != null && singleFileItemChange.New != null)
                            ClipboardHelper.SetDataToClipboard(singleFileItemChange.New.FullPath);
                    });
                return this.copyFullPathCommand;
            }
        }

        /// <summary>
        /// Gets a value indicating whether revisions are supported in this context.
        /// </summary>
        public bool AreRevisionsSupported
        {
            get
            {
                return ReviewRepository != null && ReviewRepository.Repository != null && ReviewRepository.Repository.Info.Type != RepositoryType.None;
            }
        }
        #endregion

        /// <summary>
        /// Gets a value indicating whether the file is visible in the list of review files
        /// (should be excluded = false).
        /// </summary>
        public override bool IsVisible
        {
            get
            {
                return
                  ReviewRepositoryViewModel.IsVisible(ReviewRepositoryViewModel.Editable.ReviewId, ReviewRepositoryViewModel.Editable.Id, RelativePath);
            }
            set
            {
                ReviewRepositoryViewModel.SetVisibility(ReviewRepositoryViewModel.Editable.ReviewId, ReviewRepositoryViewModel.Editable.Id, RelativePath, value);
            }
        }

        /// <summary>
        /// Gets the full path of the <see cref="RelativeDirectory" />.
        /// </summary>
        public string FullDirectory
        {
            get
            {
                if (ReviewRepository == null || ReviewRepository.Repository == null || String.IsNullOrEmpty(ReviewRepository.Repository.WorkingDirectory))
                    return RelativeDirectory;
                return Path.Combine(ReviewRepository.Repository.WorkingDirectory, RelativeDirectory.TrimStart(Path.DirectorySeparatorChar));
            }
        }

        /// <summary>
        /// Gets the directory of the <see cref="RelativePath" />, starting with a directory separator.
        /// </summary>
        public string RelativeDirectory
        {
            get
            {
                string filePath = PathHelper.GetFileDirectory(RelativePath);
                // Add a directory separator to the beginning if not exist.
                if (filePath.Length == 0 || filePath[0] != Path.DirectorySeparatorChar)
                    filePath = Path.DirectorySeparatorChar + filePath;
                return filePath;
            }
        }

        private ReviewRepository ReviewRepository
        {
            get
            {
                return this.fileItem.ReviewRepository;
            }
        }

        /// <summary>
        /// Returns an object containing source and target <see cref="FileItemViewModel" />s.
        /// </summary>
        public static Change<FileItemViewModel> GetViewModelsChange(List<FileItemViewModel> fileItemViewModels)
        {
            if (fileItemViewModels == null || fileItemViewModels.Count == 0)
                return null;
            FileItemViewModel newVersionViewModel = fileItemViewModels[0];
            FileItemViewModel oldVersionViewModel = null;
            if (fileItemViewModels.Count == 2)
            {
                oldVersionViewModel = fileItemViewModels.Find(fileItemViewModel => fileItemViewModel.ChangeType == FileItemOperation.Removed);
                if (oldVersionViewModel == null)
                    oldVersionViewModel = fileItemViewModels.Find(fileItemViewModel => fileItemViewModel.ChangeType == FileItemOperation.Modified);
                newVersionViewModel = fileItemViewModels.Find(fileItemViewModel => fileItemViewModel.ChangeType == FileItemOperation.Added);
                if (newVersionViewModel == null)
                    newVersionViewModel = fileItemViewModels.Find(fileItemViewModel => fileItemViewModel.ChangeType == FileItemOperation.Modified);
                // Obsolete file selected - nothing to compare.
                if (oldVersionViewModel == null || newVersionViewModel == null || oldVersionViewModel.ChangeType == newVersionViewModel.ChangeType)
                    return null;
            }
            return new Change<FileItemViewModel>(newVersionViewModel, oldVersionViewModel); ;
        }

        private bool HasUnreadItem(bool isRead)
        {
            if (!this.ReviewRepositoryViewModel.IsReviewer)
                return false;
            if (this.ReviewRepositoryViewModel.SelectedItems != null)
                foreach (FileItemViewModel selectedItem in this.ReviewRepositoryViewModel.SelectedItems)
                    if (UnreadTracker.Instance.FileItems.IsRead(selectedItem.fileItem) != isRead)
                        return true;
            return false;
        }

        void FileItemReadStateChanged(object sender, ParamEventArgs<Guid> e)
        {
            if (e.Param == this.ReviewRepositoryViewModel.Editable.ReviewId)
                OnPropertyChanged("IsRead");
        }

        /// <summary>
        /// Gets a FileItemOpenAction associated with the selected FileItemReviewOperation
        /// </summary>
        /// <param name="fileReviewOperation">A FileItemReviewOperation, which is type of review operation that is required to perform for one or two selected files</param>
        private static FileItemOpenAction GetOperationAction(FileItemReviewOperation fileReviewOperation)
        {
            switch (fileReviewOperation)
            {
                case FileItemReviewOperation.CompareStartWithEnd:
                    return ActionsManager.Get<AlwaysComparedFileOpenAction>();
                case FileItemReviewOperation.CompareStartWithWorking:
                    return ActionsManager.Get<MissingFileOpenAction>();
                case FileItemReviewOperation.CompareEndWithWorking:
                    return ActionsManager.Get<OpenFileAction>();
                case FileItemReviewOperation.OpenStartRevision:
                    return ActionsManager.Get<AddLaterFileOpenAction>();
                case FileItemReviewOperation.OpenEndRevision:
                    return ActionsManager.Get<OpenFileItemAction>();
                case FileItemReviewOperation.OpenWorkingCopy:
                    return ActionsManager.Get<OpenCurrentFileAction>();
                default:
                    return ActionsManager.Get<OpenFileWithBaseKeyAction>();
            }
        }

        /// <summary>
        /// Command handler.
        /// </summary>
        private void OpenContainingFolder()
        {
            ActionsManager.Get<FileItemOpenContainingFolderAction>().Execute(ReviewRepositoryViewModel.SelectedItems);
        }
    }

    #region class FileItemViewModelBase

    /// <summary>
    /// Base UI class for the Folder/File UI tree.
    /// </summary>
    public abstract class FileItemViewModelBase : ViewModelBase
    {
        private bool isFolder;

        private ReviewRepositoryViewModel reviewRepositoryViewModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileItemViewModelBase" /> class.
        /// </summary>
        /// <param name="isFolder">Indicates whether a new instance is the folder.</param>
        public FileItemViewModelBase(bool isFolder, ReviewRepositoryViewModel reviewRepositoryViewModel)
        {
            IsFolder = isFolder;
            if (reviewRepositoryViewModel == null)
                throw new ArgumentNullException("reviewRepositoryViewModel");
            ReviewRepositoryViewModel = reviewRepositoryViewModel;
        }

        /// <summary>
        /// Gets a value indicating whether the node is a folder.
        /// </summary>
        public bool IsFolder
        {
            get
            {
                return isFolder;
            }
            private set
            {
                isFolder = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is reviewer.
        /// </summary>
        public bool IsReviewer
        {
            get
            {
                return ReviewRepositoryViewModel.IsReviewer;
            }
        }

        /// <summary>
        /// Gets a value indicating whether one can add comment to the node.
        /// </summary>
        public bool CanAddComment
        {
            get
            {
                IList<ReviewRole> roles;
                ReviewerStatus? status;
                AccessHelper.GetReviewRoles(ReviewRepositoryViewModel.Editable.Review, out roles, out status);
                return roles != null && ReviewWorkflow.CanAddComment(roles);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the file is visible in the list of review files
        /// (should be excluded = false).
        /// </summary>
        public abstract bool IsVisible { get; set; }

        /// <summary>
        /// Gets the review view model object to which the tree node is associated.
        /// </summary>
        public ReviewRepositoryViewModel ReviewRepositoryViewModel
        {
            get
            {
                return reviewRepositoryViewModel;
            }
            private set
            {
                reviewRepositoryViewModel = value;
            }
        }
    }

    #endregion class FileItemViewModelBase
}
