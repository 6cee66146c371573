using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Resources;
using Devart.ReviewAssistant.VersionControl;
using Devart.ReviewAssistant.View;
using Devart.ReviewAssistant.Store;
using System.Globalization;
using DataObject = Devart.ReviewAssistant.Models.Repository;

namespace Devart.ReviewAssistant
{
    public class ReviewRepositoryViewModel : ReviewSectionViewModel
    {
        private readonly bool canModifyEntity;
        private readonly bool isReviewer;

        private readonly ReviewRepository reviewRepository;

        private ICommand editFilesCommand;
        private ICommand addRevisionsCommand;
        private ICommand viewRevisionsCommand;
        private ICommand deleteFileCommand;
        private CollectionView fileItems;
        private int unreadFileCount = -1;
        private int lastUnreadEditionIndex = -1;
        private int leftPosition;
        private ICommand removeRepositoryCommand;
        private ICommand editRevisionsRangeCommand;
        private int rightPosition;
        private ReadOnlyCollection<string> ticks;
        private ReadOnlyCollection<string> ticksToolTips;
        private List<FileItemViewModelBase> fileItemViewModels;
        private List<FileItemViewModel> selectedItems = new List<FileItemViewModel>();
        private ICommand hideOrShowReadFilesCommand;
        
        static readonly ReviewViewEntityType reviewViewEntityType = ReviewViewEntityType.Repository;

        public ReviewRepositoryViewModel(ReviewViewModel review, ReviewRepository reviewRepository, bool canModifyEntity, bool isReviewer)
            : base(review, reviewRepository.Id, reviewViewEntityType)
        {
            if (reviewRepository == null)
            {
                throw new ArgumentNullException("reviewRepository");
            }
            this.reviewRepository = reviewRepository;
            this.canModifyEntity = canModifyEntity;
            this.isReviewer = isReviewer;
            Tuple<int, int> positions = ViewStateTracker.GetInstance().GetPosition(this.Editable.Id);
            if (positions.Item1 >= 0 && positions.Item2 >= 0)
            {
                SetPositions(positions.Item1, positions.Item2, false);
            }
            else
            {
                this.ResetPositionsToLatest();
            }
        }
        
        /// <summary>
        /// Instance invisible files.
        /// </summary>
        static HashSet<string> hiddenFiles = new HashSet<string>();
        public event ParamEventHandler<ReviewRepository> Removed;

        public ICommand EditFilesCommand
        {
            get
            {
                return editFilesCommand ?? (editFilesCommand = new DelegateCommand(() => CanEditFiles, EditFiles));
            }
        }

        public ICommand AddRevisionsCommand
        {
            get
            {
                return addRevisionsCommand ?? (addRevisionsCommand = new DelegateCommand(() => CanAddRevisions, () => { ShowRevisionsDialog(RevisionsDialogMode.Add); }));
            }
        }

        public ICommand ViewRevisionsCommand
        {
            get
            {
                return viewRevisionsCommand ?? (viewRevisionsCommand = new DelegateCommand(() => true, ViewRevisions));
            }
        }

        public ICommand HideOrShowReadFilesCommand
        {
            get
            {
                if (hideOrShowReadFilesCommand == null)
                {
                    hideOrShowReadFilesCommand = new DelegateCommand(() => CanHideOrShowReadFiles,
                        () => { HideOrShowReadFiles(this.HideOrShowCommandTitle == Strings.Show); });
                }
                return hideOrShowReadFilesCommand;
            }
        }

        public bool CanHideOrShowReadFiles
        {
            get
            {
                bool hasInvisibleFile = false;
                bool hasReadFile = false;
                bool hasUnReadFile = false;
                FileItemViewModel fileItemViewModel;
                foreach (var item in this.FileItemViewModels)
                {
                    fileItemViewModel = item as FileItemViewModel;
                    if (fileItemViewModel != null)
                    {
                        if (!fileItemViewModel.IsVisible)
                        {
                            hasInvisibleFile = true;
                            break;
                        }
                        if (fileItemViewModel.IsRead)
                        {
                            hasReadFile = true;
                        }
                        else
                        {
                            hasUnReadFile = true;
                        }
                    }
                }
                return hasInvisibleFile || (hasReadFile && hasUnReadFile);

            }
        }

        public bool ShowHideOrShowReadFilesCommand
        {
            get
            {
                return this.IsReviewer && CanHideOrShowReadFiles;
            }
        }

        public string HideOrShowCommandTitle
        {
            get
            {
                bool haveVisibleReadFile = false;
                bool haveInvisibleReadFile = false;

                foreach (var item in this.FileItemViewModels)
                {
                    FileItemViewModel fileItemViewModel = item as FileItemViewModel;
                    if (fileItemViewModel != null && fileItemViewModel.IsRead)
                    {
                        if (fileItemViewModel.IsVisible)
                        {
                            haveVisibleReadFile = true;
                            break;
                        }
                        else
                        {
                            haveInvisibleReadFile = true;
                        }
                    }
                }

                if (!haveVisibleReadFile)
                {
                    if (haveInvisibleReadFile)
                    {
                        return Strings.Show;
                    }
                }
                return Strings.Hide; 
            }
        }
        public bool CanEditFiles
        {
            get { return Review.CanModifyFileItems && Editable.AllowFileAdd; }
        }

        public bool CanModifyFileItems
        {
            get { return Review.CanModifyFileItems; }
        }

        public bool CanAddRevisions
        {
            get { return Review.CanModifyFileItems && ShowAdd && Review.Status != ReviewStatus.Closed; }
        }
        
        public bool CanEditRevisionsRange
        {
            get { return Review.CanModifyFileItems && ShowEditRevisionsRange && Review.Status != ReviewStatus.Closed; }
        }
        
        public bool CanDeleteFile
        {
            get { return CanEditFiles && Editable.Editions.Count > 0 && EndEdition.FileItems.Count > 0; }
        }

        public bool CanModifyEntity
        {
            get { return canModifyEntity; }
        }

        public ICommand DeleteFileCommand
        {
            get
            {
                if (deleteFileCommand == null)
                {
                    deleteFileCommand = new DelegateCommand(CanExecuteDeleteFile, DeleteFile);
                }
                return deleteFileCommand;
            }
        }

        public ReviewRepository Editable
        {
            get
            {
                return reviewRepository;
            }
        }

        public List<FileItemViewModelBase> FileItemViewModels
        {
            get
            {
                if (fileItemViewModels == null)
                {
                    Dictionary<string, Tuple<FileItem, FileItemOperation>> flatFiles = new Dictionary<string, Tuple<FileItem, FileItemOperation>>(StringComparer.InvariantCultureIgnoreCase);
                    for (int i = this.LeftPosition; i < this.RightPosition; i++)
                    {
                        foreach (var fileItem in Editable.Editions[i].FileItems)
                        {
                            Tuple<FileItem, FileItemOperation> tuple;

                            if (flatFiles.TryGetValue(fileItem.RelativePath, out tuple))
                            {
                                FileItem itemToAdd = fileItem;
                                var info = RevisionHelper.GetFileItemOperationInfo(tuple.Item1, fileItem);

                                if (info.BasePath != null && info.BasePath == tuple.Item1.OldRelativePath)
                                {
                                    itemToAdd = tuple.Item1;
                                }

                                tuple = new Tuple<FileItem, FileItemOperation>(itemToAdd, info.Operation);
                            }
                            else
                            {
                                tuple = new Tuple<FileItem, FileItemOperation>(fileItem, fileItem.Operation);

                                if (!string.IsNullOrEmpty(fileItem.OldRelativePath))
                                {
                                    flatFiles.Remove(fileItem.OldRelativePath);
                                }
                            }

                            flatFiles[fileItem.RelativePath] = tuple;
                        }
                    }

                    var fileViewModels = new List<FileItemViewModel>();
                    foreach (var item in flatFiles)
                    {
                        fileViewModels.Add(new FileItemViewModel(this, item.Value.Item1) { ChangeType = item.Value.Item2 });
                    }

                    fileItemViewModels = new List<FileItemViewModelBase>();
                    // sort files by folders and file names
                    var directories = fileViewModels.GroupBy(a => new DirectoryKey<string, string>(a.FullDirectory, a.RelativeDirectory)).ToList();
                    directories.Sort((a, b) => String.Compare(a.Key.lx(), b.Key.lx(), StringComparison.CurrentCultureIgnoreCase));
                    foreach (var fileOrDirectory in directories)
                    {
                        fileItemViewModels.Add(new FolderItemViewModel(this, fileOrDirectory.Key.lx(), fileOrDirectory.Key.ly()));

                        var fileList = fileOrDirectory.ToList();
                        fileList.Sort((a, b) => String.Compare(a.FileName, b.FileName, true));
                        fileItemViewModels.AddRange(fileList);
                    }
                }
                return fileItemViewModels;
            }
        }

        public CollectionView FileItems
        {
            get
            {
                int currentPosition = (this.fileItems != null ? this.fileItems.CurrentPosition : -1);
                var visibleFileItemViewModels = this.FileItemViewModels.Where(a => a.IsVisible).ToList();
                this.fileItems = new ListCollectionView(visibleFileItemViewModels);
                if (currentPosition >= visibleFileItemViewModels.Count)
                {
                    currentPosition = visibleFileItemViewModels.Count - 1;
                }
                if (currentPosition >= 0)
                {
                    this.fileItems.MoveCurrentToPosition(currentPosition);
                }
                return this.fileItems;
            }
        }

        public int UnreadFileCount
        {
            get
            {
                if (unreadFileCount < 0)
                {
                    this.CalculateUnreadFileCount();
                }
                return unreadFileCount;
            }
        }

        public string UnreadFileCountText
        {
            get
            {
                int count = this.UnreadFileCount;
                if (count < 1)
                {
                    return string.Empty;
                }

                if (count == 1)
                {
                    return Strings.OneFileDependsOnYourRevision;
                }

                return String.Format(Strings.FilesDependsOnYourRevision, count);
            }
        }

        public ICommand RemoveRepositoryCommand
        {
            get {
                return removeRepositoryCommand ?? (removeRepositoryCommand = new DelegateCommand(() => true, () =>
                {
                    if (Removed != null)
                    {
                        Removed(this, ParamEventArgs.From(this.Editable));
                    }
                }));
            }
        }

        public ICommand EditRevisionsRangeCommand
        {
            get { return editRevisionsRangeCommand ?? (editRevisionsRangeCommand = new DelegateCommand(CanEditRevisions, () => { ShowRevisionsDialog(RevisionsDialogMode.Edit); })); }
        }

        public string RepositoryName
        {
            get
            {
                if (Editable.Repository == null)
                {
                    return String.Empty;
                }
                string repositoryName = Strings.Repository;

                int repositoryCount = 0;
                foreach (var repository in this.Review.Editable.Project.Repositories)
                {
                    if (!repository.IsDeleted)
                    {
                        repositoryCount++;
                    }
                }

                if (repositoryCount > 1 || this.Editable.Repository.IsDeleted)
                {
                    repositoryName += " " + new RepositoryPresentationViewModel(this.Editable.Repository, null, false).Description;
                }
                return repositoryName;
            }
        }

        public string RevisionsTypeTitle
        {
            get
            {
                if (!UseShelvesets)
                {
                    return Strings.ChangesetsRangeFolderMsg;
                }
                return Strings.ShelvesetsRangeFolderMsg;
            }
        }

        public int LeftPosition
        {
            get
            {
                return leftPosition;
            }
            set
            {
                if (LeftPosition != value)
                {
                    SetPositions(value, (int?)null, true);
                    OnPropertyChanged("LeftPosition");
                }
            }
        }

        public int RightPosition
        {
            get
            {
                return rightPosition;
            }
            set
            {
                if (RightPosition != value)
                {
                    SetPositions(null, value, true);
                    OnPropertyChanged("RightPosition");
                }
            }
        }

        public bool ShowAdd
        {
            get
            {
                return Editable.Repository != null && this.RepositoryType != RepositoryType.None && !Review.IsNew;
            }
        }

        public bool ShowEditRevisionsRange
        {
            get
            {
                return Editable.Repository != null && this.RepositoryType != RepositoryType.None && !Editable.AllowFileAdd;
            }
        }

        public bool ShowIterationBlock
        {
            get
            {
                return VCConnectionHelper.HasChangesets(RepositoryType) && EndEdition != null;
            }
        }

        public bool ShowBranches
        {
            get
            {
                return !String.IsNullOrEmpty(Editable.Branches);
            }
        }

        public string IterationSliderTitle
        {
            get
            {
                string title = UseShelvesets ? Strings.Shelvesets : Strings.Changesets;
                if (ShowIterationSlider)
                {
                    title += " " + Strings.VariesBetweenRevisions;
                }
                else if (EndEdition != null)
                {
                    title = String.Format(Strings.FormatBetweenRevisionsCountRevisions, EndEdition.Revisions.RevisionIds.Length, title);
                    if (EndEdition.Revisions.RevisionIds.Length > 1)
                    {
                        title += Strings.RevisionsPlurality;
                    }
                }

                return title;
            }
        }

        public ReadOnlyCollection<string> RevisionTicks
        {
            get
            {
                if (ticks == null)
                {
                    List<string> revisions = new List<string>();
                    string baseRevision = null;
                    if (FirstEdition != null)
                    {
                        baseRevision = FirstEdition.BaseRevision;
                    }
                    revisions.Add(string.IsNullOrEmpty(baseRevision) ? Strings.NotSupported : RevisionDisplayHelper.GetRevisionStr(baseRevision));
                    foreach (var item in Editable.Editions)
                    {
                        revisions.Add(RevisionDisplayHelper.GetRevisionStr(item.Revisions.LastRevision));
                    }
                    ticks = new ReadOnlyCollection<string>(revisions);
                }
                return ticks;
            }
        }

        public ReadOnlyCollection<string> TicksToolTips
        {
            get
            {
                if (ticksToolTips == null)
                {
                    List<string> revisions = new List<string>();
                    string baseRevision = null;
                    if (FirstEdition != null)
                    {
                        baseRevision = FirstEdition.BaseRevision;
                    }
                    revisions.Add(string.IsNullOrEmpty(baseRevision) ? string.Empty : RevisionDisplayHelper.GetRevisionStr(baseRevision));
                    foreach (var item in Editable.Editions)
                    {
                        revisions.Add(RevisionDisplayHelper.GetRevisionStr(item.Revisions.LastRevision, false, true));
                    }
                    ticksToolTips = new ReadOnlyCollection<string>(revisions);
                }
                return ticksToolTips;
            }
        }

        public string EndRevision
        {
            get
            {
                return
                    RevisionDisplayHelper.GetRevisionStr(EndEdition != null ? EndEdition.Revisions.LastRevision : string.Empty);
            }
        }

        public ReviewEdition FirstEdition
        {
            get
            {
                return Editable.FirstEdition;
            }
        }

        public ReviewEdition EndEdition
        {
            get
            {
                return Editable.EndEdition;
            }
        }

        public string Branches
        {
            get
            {
                return Editable.Branches;
            }
        }

        public bool IsReviewer
        {
            get { return isReviewer; }
        }
        
        public List<FileItemViewModel> SelectedItems
        {
            get { return this.selectedItems; }
            set 
            { 
                this.selectedItems = value; 
                this.OnPropertyChanged("SelectedItems"); 
            }
        }

        public bool IsOneOrRenamedFileSelected
        {
            get
            {
                if (SelectedItems == null || SelectedItems.Count == 0)
                {
                    return false;
                }

                return SelectedItems.Count == 1 || (SelectedItems.Count == 2 && (SelectedItems[0].ChangeType != SelectedItems[1].ChangeType));
            }
        }

        public bool ShowIterationSlider
        {
            get
            {
                return RevisionTicks.Count > 2;
            }
        }

        public RepositoryType RepositoryType
        {
            get 
            { 
                return this.Editable.Repository.Info.Type;
            }
        }

        public bool UseShelvesets
        {
            get 
            { 
                return (this.EndEdition.Revisions != null && this.EndEdition.Revisions.IsShelveset());
            }
        }

        private int RightLastUnreadEditionPosition
        {
            get
            {
                if (lastUnreadEditionIndex < 0)
                {
                    this.CalculateUnreadFileCount();
                }
                return lastUnreadEditionIndex;
            }
        }

        #region Static members
        public static bool IsVisible(Guid reviewId, Guid repositoryId, string fileRelativePath)
        {
            string name = string.Join("|", new object[] { reviewId, repositoryId, fileRelativePath.ToUpperInvariant() });
            return !hiddenFiles.Contains(name);
        }

        public static void SetVisibility(Guid reviewId, Guid repositoryId, string fileRelativePath, bool isVisible)
        {
            if (ReviewRepositoryViewModel.IsVisible(reviewId, repositoryId, fileRelativePath) != isVisible)
            {
                string uniqueFileIdentity = string.Join("|", new object[] { reviewId, repositoryId, fileRelativePath.ToUpperInvariant() });
                if (isVisible)
                {
                    hiddenFiles.Remove(uniqueFileIdentity);
                }
                else
                {
                    hiddenFiles.Add(uniqueFileIdentity);
                }
            }
        }

        public static void UpdateHiddenFiles()
        {
            // update hidden file names only for reviews assigned to the Store.Storage.Instance
            Dictionary<Guid, HashSet<string>> allFilesByRepository = new Dictionary<Guid, HashSet<string>>();

            foreach (var repository in Store.Storage.Instance.Reviews.Items.SelectMany(a => !a.IsDeleted ? a.Repositories.Where(b => !b.IsDeleted) : Enumerable.Empty<ReviewRepository>()))
            {
                HashSet<string> exitingFiles = new HashSet<string>();
                foreach (var edition in repository.Editions)
                {
                    if (!edition.IsDeleted)
                    {
                        foreach (FileItem file in edition.FileItems)
                        {
                            if (!file.IsDeleted)
                            {
                                exitingFiles.Add(file.RelativePath.ToUpperInvariant());
                            }
                        }
                    }
                }
                allFilesByRepository[repository.Id] = exitingFiles;
            }

            // remove not visible file that does't exists now
            hiddenFiles.RemoveWhere((a) =>
            {
                // parse uniqueFileIdentity
                string[] items = a.Split('|');
                if (items.Length != 3)
                {
                    return true;
                }
                Guid repositoryId = new Guid(items[1]);
                string filePath = items[2];
                // all files in review (without deleted editions and files)
                HashSet<string> exitingFiles = null;
                if (allFilesByRepository.TryGetValue(repositoryId, out exitingFiles) && exitingFiles.Contains(filePath))
                {
                    // this file is exists, do not remove
                    return false;
                }
                return true;
            });
        }

        #endregion

        public ReviewEdition GetEdition(int editionIndex)
        {
            return Editable.GetEdition(editionIndex);
        }

        public void MarkAllFilesAsRead()
        {
            if (this.IsReviewer)
            {
                var allFiles = GetAllFiles();
                UnreadTracker.Instance.BeginUpdate();
                try
                {
                    foreach (var item in allFiles)
                    {
                        UnreadTracker.Instance.FileItems.MarkAsRead(item.GetFileItem());
                    }
                }
                finally
                {
                    UnreadTracker.Instance.EndUpdate();
                }
            }
        }

        public void HideOrShowReadFiles(bool showFile)
        {
            foreach (var item in this.FileItemViewModels)
            {
                FileItemViewModel fileItemViewModel = item as FileItemViewModel;
                if (fileItemViewModel != null && fileItemViewModel.IsRead)
                {
                    fileItemViewModel.IsVisible = showFile;
                }
            }
            this.UpdateVisibleFilesAndHideCommand();
            this.fileItemViewModels = null;
            this.OnPropertyChanged("FileItemViewModels");
        }

        public void UpdateVisibleFilesAndHideCommand()
        {
            foreach (var item in this.FileItemViewModels)
            {
                FileItemViewModel fileItemViewModel = item as FileItemViewModel;
                if (fileItemViewModel != null && !fileItemViewModel.IsRead)
                {
                    fileItemViewModel.IsVisible = true;
                }
            }
            this.OnPropertyChanged("CanHideOrShowReadFiles");
            this.OnPropertyChanged("ShowHideOrShowReadFilesCommand");
            this.OnPropertyChanged("HideOrShowCommandTitle");
        }

        internal bool ChooseAndAddFiles(bool addRevisions)
        {
            if (Editable.Editions.Count == 0)
            {
                throw new InvalidOperationException();
            }

            if (Editable.Repository == null)
            {
                return false;
            }

            if (VCConnectionHelper.IsLocalRepository(this.RepositoryType))
            {
                if (String.IsNullOrWhiteSpace(Editable.Repository.WorkingDirectory))
                {
                    MessageWindow.Show(string.Format(CultureInfo.InvariantCulture, Strings.WorkingDirectoryIsEmpty, Editable.Repository.Description), MessageIconType.Error);
                    return false;
                }

                if (!PathHelper.DirectoryExists(Editable.Repository.WorkingDirectory))
                {
                    MessageWindow.Show(string.Format(CultureInfo.InvariantCulture, "{0}\n{1}", Strings.FolderPathNotExist, Editable.Repository.WorkingDirectory), MessageIconType.Error);
                    return false;
                }
            }

            List<string> currentFilesPaths = new List<string>();
            foreach (var edition in Editable.Editions)
            {
                currentFilesPaths.AddRange(Array.ConvertAll(edition.FileItems.ToArray(), file => file.RelativePath));
            }

            ChooseFilesDialog filesDialog = null;
            filesDialog = DialogHelper.PerformWithWaitCursor(() => 
            {
                IFileProvider fileProvider = null;
                if (this.RepositoryType == RepositoryType.None)
                {
                    fileProvider = new LocalFileProvider(Editable.Repository.WorkingDirectory);
                }
                else
                {
                    fileProvider = VCConnectionFactory.CreateConnection(Editable.Repository);
                }

                filesDialog = new ChooseFilesDialog();
                filesDialog.Title = Strings.ReviewAddFilesDialogTitle;
                if (!filesDialog.LoadContentRecursively(fileProvider, VCConnectionHelper.GetDisplayRootFolder(Editable.Repository), currentFilesPaths))
                {
                    return null;
                }
                return filesDialog;
            });

            if (filesDialog == null)
            {
                return false;
            }

            bool? result = DialogHelper.ShowDialog(filesDialog, true);
            if (result.HasValue && result.Value)
            {
                var files = filesDialog.GetCheckedFiles();
                if (files == null || files.Count == 0)
                {
                    return false;
                }
                if (addRevisions && this.RepositoryType != RepositoryType.None)
                {
                    using (var connection = VCConnectionFactory.CreateConnection(Editable.Repository))
                    {
                        if (connection == null)
                        {
                            return false;
                        }
                        const int count = 1; // get last revision
                        VCRevisionsFilter filter = new VCRevisionsFilter(null, count, null, null, null);
                        var getRevisionsResult = connection.GetRevisions(filter);
                        if (getRevisionsResult.ResultType == VCOperationResultType.Success && getRevisionsResult.Value.Length > 0)
                        {
                            EndEdition.Revisions = new RevisionSet(getRevisionsResult.Value[0].Id);
                            EndEdition.BaseRevision = string.Empty;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    this.ticks = null;
                    this.ticksToolTips = null;
                }

                EndEdition.FileItems.BeginUpdate();
                EndEdition.FileItems.Clear();
                foreach (string file in files)
                {
                    EndEdition.FileItems.Add(new FileItem
                    {
                        Id = GuidHelper.NewGuid(),
                        ReviewEdition = EndEdition,
                        Operation = FileItemOperation.Added,
                        RelativePath = file,
                        RowInfo = RowInfo.Now
                    });
                }
                EndEdition.FileItems.EndUpdate();

                IsDirty = true;
                ExpandReview();
                UpdateControls();
                return true;
            }
            return false;
        }

        internal bool ShowRevisionsDialog(RevisionsDialogMode mode)
        {
            if (Editable.Editions.Count == 0)
            {
                throw new InvalidOperationException();
            }

            DataObject dataObject = Editable.Repository;
            if (dataObject == null)
            {
                return false;
            }

            bool haveToLoadChanges = !Review.IsNew && EndEdition.Revisions.IsSpecified;
            bool localStoreLocker = mode == RevisionsDialogMode.Add & haveToLoadChanges;

            using (var vcConnection = VCConnectionFactory.CreateConnection(dataObject))
            {
                if (vcConnection == null)
                {
                    return false;
                }

                vcConnection.UseShelvesets = this.UseShelvesets;
                
                ChooseRevisionsDialog.Parameters parameters = new ChooseRevisionsDialog.Parameters();
                parameters.Repository = dataObject;
                parameters.VCConnection = vcConnection;
                parameters.CanChangeUseShelvesets = !haveToLoadChanges;
                parameters.DialogMode = mode;

                var revisionsFilter = new RevisionFilter();

                ChooseRevisionDialogOptions options = ReviewAssistantOptions.Instance.ChooseRevisionDialogOptions;
                if (mode != RevisionsDialogMode.View)
                {
                    var filter = options.GetRevisionFilter(Editable.Repository.Id);
                    if (filter != null)
                    {
                        if (Review.IsNew || string.IsNullOrEmpty(EndEdition.Revisions.LastRevision))
                        {
                            // use default options
                            revisionsFilter.Assign(filter);
                            if (revisionsFilter.RevisionLimit <= 0)
                            {
                                revisionsFilter.RevisionLimit = 1000;
                            }
                        }
                        else
                        {
                            // add new revisions to existing
                            revisionsFilter.Assign(RevisionFilter.EmptyFilter); // at first reset grid to default options
                            revisionsFilter.RevisionLimit = 1000;
                            if (localStoreLocker && Editable.Editions.Count > 0)
                            {
                                revisionsFilter.RevisionLimit = -1;
                            }
                            else if (filter.RevisionLimit > 0)
                            {
                                revisionsFilter.RevisionLimit = filter.RevisionLimit;
                            }
                        }
                    }
                    else
                    {
                        // reset default options
                        revisionsFilter.Assign(RevisionFilter.EmptyFilter);
                        revisionsFilter.RevisionLimit = 100;
                    }
                }


                if (localStoreLocker)
                {
                    parameters.SelectedRevisionIds = new string[] { };
                    parameters.AncestorRevisionId = EndEdition.Revisions.LastRevision;
                }
                else
                {
                    List<string> selectedRevisionIds = new List<string>();
                    HashSet<string> addedPaths = new HashSet<string>();
                    foreach (var item in Editable.Editions)
                    {
                        selectedRevisionIds.AddRange(item.Revisions.RevisionIds);
                        foreach (var fileItem in item.FileItems)
                        {
                            addedPaths.Add(fileItem.RelativePath.ToUpperInvariant());
                        }
                    }
                    parameters.SelectedRevisionIds = selectedRevisionIds.ToArray();
                    parameters.AddedFilesPaths = addedPaths.ToList();

                    if (mode == RevisionsDialogMode.View)
                    {
                        revisionsFilter.Assign(RevisionFilter.EmptyFilter);
                        parameters.AncestorRevisionId = FirstEdition.BaseRevision;
                        parameters.DescendantRevisionId = EndEdition.Revisions.LastRevision;
                    }
                }

                if (mode != RevisionsDialogMode.View)
                {
                    bool isAdd = mode == RevisionsDialogMode.Add;

                    // Apply button pressed on ChooseRevisionsDialog
                    parameters.OnApply = (changeSet) =>
                    {
                        if (this.RepositoryType == RepositoryType.TFS)
                        {
                            string workItemTfsRepostioryUrl = Editable.Repository.Info.Host;
                            var tfsGitRepositoryList = Editable.Review.Project.Repositories.Where(x => !x.IsDeleted && x.Info.Type == RepositoryType.TFS && x.Info.Host.Equals(workItemTfsRepostioryUrl, StringComparison.InvariantCultureIgnoreCase)).ToList();
                            var tfsGitChangeSetList = changeSet.SplitByRepositories(this.Editable.RepositoryId, tfsGitRepositoryList);

                            if (tfsGitChangeSetList.Count > 1 || !tfsGitChangeSetList.ContainsKey(this.Editable.RepositoryId))
                            {
                                return UpdateGitEditionsRype(isAdd, this.Editable.RepositoryId, tfsGitChangeSetList);
                            }
                        }

                        return ApplyRevisions(isAdd, vcConnection, changeSet);
                    };
                }

                var revisionsDialog = new ChooseRevisionsDialog(parameters, revisionsFilter);
                bool? result = DialogHelper.ShowDialog(revisionsDialog, false);
                return (result.HasValue && result.Value);
            }
        }

        internal void ResetUnreadCounts()
        {
            unreadFileCount = -1;
            OnPropertyChanged("UnreadFileCountText");
            OnPropertyChanged("UnreadFileCount");
            this.UpdateVisibleFilesAndHideCommand();
        }

        internal void ResetPositionsToLatest()
        {
            lastUnreadEditionIndex = -1;
            int newIndex = RightLastUnreadEditionPosition >= 0 ? RightLastUnreadEditionPosition : 0;
            int max = Editable.Editions.Count;
            SetPositions(newIndex, max, false);
            ViewStateTracker.GetInstance().SetPosition(this.Editable.Id, -1, -1);
        }

        private static bool LoadChangesetsByRevisions(VCConnection connection, VCRevisionChangeSet changeSet)
        {
            var revisions = changeSet.Revisions;
            var fileChanges = changeSet.Changes;

            // filter revisions
            HashSet<string> revisionIds = new HashSet<string>();
            foreach (var item in fileChanges)
            {
                revisionIds.Add(item.RelativeFilePath.ToUpperInvariant());
            }

            for (int i = 0; i < revisions.Count; i++)
            {
                var revisionChangesResult = connection.GetChanges(new string[] { revisions[i].Id });
                if (revisionChangesResult.ResultType != VCOperationResultType.Success)
                {
                    return false;
                }

                if (revisionChangesResult.Value.Length != 0)
                {
                    if (Array.Find(revisionChangesResult.Value, by => revisionIds.Contains(by.RelativeFilePath.ToUpperInvariant())) == null)
                    {
                        revisions.RemoveAt(i);
                        i--;
                    }
                }
            }

            return true;
        }

        private VCRevisionChangeSet ForceSingleRepositoryChangeSet(VCConnection connection, VCRevisionChangeSet changeSet, ReviewRepository repository)
        {
            HashSet<string> existRevisions = new HashSet<string>(changeSet.Revisions.Select(a => a.Id));
            List<string> idsToAdd = new List<string>();
            foreach (var edition in repository.Editions)
            {
                foreach (var id in edition.Revisions.RevisionIds)
                {
                    if (existRevisions.Contains(id) == false)
                    {
                        existRevisions.Add(id);
                        idsToAdd.Add(id);
                    }
                }
            }

            // all revisions that were reviewed are in set
            if (idsToAdd.Count == 0)
            {
                return changeSet;
            }

            int start;
            int end;
            if (!int.TryParse(idsToAdd[0], out start) || !int.TryParse(idsToAdd[idsToAdd.Count - 1], out end))
            {
                return changeSet;
            }

            int oldStart;
            int oldEnd;
            if (!int.TryParse(changeSet.Revisions[0].Id, out oldStart) || !int.TryParse(changeSet.Revisions[changeSet.Revisions.Count - 1].Id, out oldEnd))
            {
                return changeSet;
            }


            List<VCRevision> revisionsUnion = new List<VCRevision>();

            // create VCRevision list
            int minId = Math.Min(start, oldStart);
            int maxId = Math.Max(end, oldEnd);

            VCRevision currentParent = null;

            for (int id = minId; id <= maxId; id++)
            {
                VCRevision revision = new VCRevision(id.ToString());
                revision.Parents.Add(currentParent);
                currentParent = revision;
                if (existRevisions.Contains(revision.Id))
                {
                    revisionsUnion.Add(revision);
                }
            }



            // get missing changeSet
            var changesResult = connection.GetChanges(idsToAdd.ToArray());
            if (changesResult.ResultType != VCOperationResultType.Success)
            {
                return null;
            }

            HashSet<string> existFiles = new HashSet<string>(changeSet.Changes.Select(a => PathHelper.GetCanonicalFilePath(a.RelativeFilePath, true)));
            HashSet<string> missingFilesToAdd = new HashSet<string>(changesResult.Value.Select(a => PathHelper.GetCanonicalFilePath(a.RelativeFilePath, true)));


            foreach (var edition in repository.Editions)
            {
                foreach (var fileItem in edition.FileItems)
                {
                    string filePath = PathHelper.GetCanonicalFilePath(fileItem.RelativePath, true);

                    if (missingFilesToAdd.Contains(filePath))
                    {
                        existFiles.Add(filePath);
                    }
                }
            }



            // get missing changeSet
            var allChangesResult = connection.GetChanges(revisionsUnion.Select(a => a.Id).ToArray());
            if (allChangesResult.ResultType != VCOperationResultType.Success)
            {
                return null;
            }

            List<VCRevisionChange> allChanges = allChangesResult.Value.Where(a => existFiles.Contains(PathHelper.GetCanonicalFilePath(a.RelativeFilePath, true))).ToList();

            return new VCRevisionChangeSet(revisionsUnion, allChanges);
        }

        private bool UpdateGitEditionsRype(bool forceSingleRepository, Guid selfRepositoryId, Dictionary<Guid, VCRevisionChangeSet> changeSetDict)
        {
            bool success = true;

            List<ReviewRepository> newHashedRepositories = new List<ReviewRepository>();

            try
            {
                foreach (var repositoryId in changeSetDict.Keys)
                {
                    if (this.Review.FindReviewRepository(repositoryId) == null)
                    {
                        ReviewRepositoryViewModel newHashedRepositoryVM = Review.AddReviewRepository(repositoryId, false);
                        newHashedRepositories.Add(newHashedRepositoryVM.Editable);
                    }
                }

                foreach (var item in changeSetDict)
                {
                    Guid repositoryId = item.Key;
                    VCRevisionChangeSet changes = item.Value;

                    var reviewRepositoryVM = this.Review.FindReviewRepository(repositoryId);
                    var reviewRepositoryEntity = reviewRepositoryVM.Editable;
                    string lastEditionRevisionId = reviewRepositoryEntity.EndEdition.Revisions.LastRevision;
                    string newEditionRevisionId = changes.Revisions[0].Id;

                    int lastRevisionIdInt;
                    int newEditionRevisionIdInt;
                    bool haveToLoadChanges = forceSingleRepository
                                             && int.TryParse(lastEditionRevisionId, out lastRevisionIdInt)
                                             && int.TryParse(newEditionRevisionId, out newEditionRevisionIdInt)
                                             && newEditionRevisionIdInt > lastRevisionIdInt;

                    var vcConnection = VCConnectionFactory.CreateConnection(reviewRepositoryEntity.Repository);
                    try
                    {
                        if (!haveToLoadChanges && repositoryId != selfRepositoryId)
                        {
                            // if repository is new, and it was not loaded yet - get changes from server
                            changes = this.ForceSingleRepositoryChangeSet(vcConnection, changes, reviewRepositoryEntity);
                            success = changes != null;
                        }
                        if (success)
                        {
                            success = reviewRepositoryVM.ApplyRevisions(haveToLoadChanges, vcConnection, changes);
                        }

                        if (!success)
                        {
                            break;
                        }
                    }
                    finally
                    {
                        if (vcConnection != null)
                        {
                            vcConnection.Dispose();
                        }
                    }
                }
            }
            finally
            {
                if (!success)
                {
                    this.Review.RemoveReviewRepositories(newHashedRepositories);
                }
            }

            return success;
        }

        private string FindCommonBaseRevision(ICollection<VCRevision> revisions, List<string> targetRevisionIds)
        {
            Dictionary<string, HashSet<string>> reachedTargetsByRevision = new Dictionary<string, HashSet<string>>();
            DateTime latestRevisionDate = DateTime.MinValue;
            string latestRevisionId = string.Empty;

            Action<VCRevision, HashSet<string>> visitRevision = null;
            visitRevision = (revision, reachedTargets) =>
            {
                HashSet<string> knownTargets;
                if (reachedTargetsByRevision.TryGetValue(revision.Id, out knownTargets))
                {
                    if (knownTargets.IsSupersetOf(reachedTargets))
                    {
                        return;
                    }
                    knownTargets.UnionWith(reachedTargets);
                }
                else
                {
                    knownTargets = new HashSet<string>(reachedTargets);
                    reachedTargetsByRevision[revision.Id] = knownTargets;
                }

                if (knownTargets.Count == targetRevisionIds.Count)
                {
                    if (revision.DateTime > latestRevisionDate)
                    {
                        latestRevisionId = revision.Id;
                        latestRevisionDate = revision.DateTime;
                    }
                    return;
                }

                if (targetRevisionIds.Contains(revision.Id))
                {
                    reachedTargets = new HashSet<string>(reachedTargets);
                    reachedTargets.Add(revision.Id);
                }

                foreach (var parent in revision.Parents)
                {
                    visitRevision(parent, reachedTargets);
                }
            };

            VCRevision lastRevision = revisions.FirstOrDefault(a => a.Id == targetRevisionIds[targetRevisionIds.Count - 1]);
            if (lastRevision != null)
            {
                visitRevision(lastRevision, new HashSet<string>());
            }
            return latestRevisionId;
        }

        private bool CheckRevisionsAreAncestors(VCRevision[] allRevisions, IList<VCRevision> revisions)
        {
            VCRevision targetRevision = revisions[revisions.Count - 1];
            HashSet<string> visitedRevisionIds = new HashSet<string>();

            Action<VCRevision> visitAncestors = null;
            visitAncestors = revision =>
            {
                if (visitedRevisionIds.Contains(revision.Id))
                {
                    return;
                }
                visitedRevisionIds.Add(revision.Id);
                foreach (var parent in revision.Parents)
                {
                    visitAncestors(parent);
                }
            };

            visitAncestors(allRevisions.First(a => a.Id == targetRevision.Id));

            List<VCRevision> notAncestors = revisions.Where(a => !visitedRevisionIds.Contains(a.Id)).ToList();
            if (notAncestors.Count != 0)
            {
                string details = string.Format(CultureInfo.InvariantCulture, StringResolver.GetString(1489243786), targetRevision.DisplayId, string.Join(", ", notAncestors.ConvertAll(a => a.DisplayId)));
                MessageWindow.Show(StringResolver.GetString(1489243886), MessageIconType.Warning, details);
                return false;
            }
            return true;
        }

        private bool LoadBaseRevision(VCConnection connection, bool forceSingleRepository, IList<VCRevision> revisions, out string baseRevision)
        {
            if (connection == null)
            {
                throw new ArgumentNullException(StringResolver.GetString(1489243662));
            }
            if (revisions == null)
            {
                throw new ArgumentNullException(StringResolver.GetString(1489243709));
            }
            if (revisions.Count == 0)
            {
                baseRevision = null;
                return true;
            }

            List<string> revisionIds = revisions.Select(a => a.Id).ToList();
            VCRevision[] allRevisions;

            if (VCConnectionHelper.HasFlatRevisionList(connection.RepositoryInfo.Type))
            {
                if (UseShelvesets && EndEdition.EditionNo > 0 && forceSingleRepository)
                {
                    baseRevision = string.Empty;
                    return true;
                }
                var parentRevisionResult = connection.GetParentRevisionId(revisions[0].Id);
                if (parentRevisionResult.ResultType == VCOperationResultType.Success)
                {
                    baseRevision = parentRevisionResult.Value;
                    return true;
                }
                baseRevision = string.Empty;
                return false;
            }

            baseRevision = FindCommonBaseRevision(revisions, revisionIds);
            if (!string.IsNullOrEmpty(baseRevision))
            {
                allRevisions = revisions.ToArray();
                return CheckRevisionsAreAncestors(allRevisions, revisions);
            }

            if (forceSingleRepository)
            {
                string lastRevision = EndEdition.Revisions.LastRevision;
                var descendantsResult = connection.GetRevisions(new VCRevisionsFilter(lastRevision));
                if (descendantsResult.ResultType != VCOperationResultType.Success)
                {
                    return false;
                }
                allRevisions = descendantsResult.Value;
                baseRevision = FindCommonBaseRevision(allRevisions, revisionIds);
                if (string.IsNullOrEmpty(baseRevision))
                {
                    baseRevision = lastRevision;
                }
                return CheckRevisionsAreAncestors(allRevisions, revisions);
            }

            HashSet<string> revisionIdSet = new HashSet<string>(revisionIds);
            int revisionLimit = revisions.Count;
            bool allRevisionsFound = false;
            do
            {
                revisionLimit *= 10;
                var revisionsResult = connection.GetRevisions(new VCRevisionsFilter(string.Empty, string.Empty, revisionLimit));
                if (revisionsResult.ResultType != VCOperationResultType.Success)
                {
                    return false;
                }
                allRevisions = revisionsResult.Value;
                if (!allRevisionsFound)
                {
                    if (allRevisions.Count(a => revisionIdSet.Contains(a.Id)) == revisions.Count)
                    {
                        allRevisionsFound = true;
                        if (!CheckRevisionsAreAncestors(allRevisions, revisions))
                        {
                            return false;
                        }
                    }
                }
                if (allRevisionsFound)
                {
                    baseRevision = FindCommonBaseRevision(allRevisions, revisionIds);
                }
            }
            while (string.IsNullOrEmpty(baseRevision) && allRevisions.Length == revisionLimit);

            if (allRevisionsFound)
            {
                return true;
            }
            return CheckRevisionsAreAncestors(allRevisions, revisions);
        }

        private bool ApplyRevisions(bool forceSingleRepository, VCConnection connection, VCRevisionChangeSet changeSet)
        {
            if (!LoadChangesetsByRevisions(connection, changeSet))
            {
                return false;
            }

            bool haveToLoadChanges = !Review.IsNew && EndEdition.Revisions.IsSpecified;
            forceSingleRepository &= haveToLoadChanges;

            var revisions = changeSet.Revisions;
            var fileChanges = changeSet.Changes;
            RevisionSet revisionSet = new RevisionSet(revisions.ToList().ConvertAll(revision => revision.Id).ToArray());

            string baseRevision;
            bool loadBaseRevisionResult = this.LoadBaseRevision(connection, forceSingleRepository, revisions, out baseRevision);
            if (!loadBaseRevisionResult)
            {
                return false;
            }

            // get revision users for file authors
            var revisionAuthtorDict = this.GetRevisionUserDictionary(revisions);

            if (forceSingleRepository)
            {
                // append a new edition
                this.AppendNewEdition(revisionSet, baseRevision, fileChanges);
                this.UpdateEditionsWithNewAuthors(connection, Editable.EndEdition, revisionAuthtorDict);
            }
            else
            {
                List<string> filesList = fileChanges.ToList().ConvertAll(change => change.RelativeFilePath);
                if (!this.ReplaceRevisions(revisionSet.RevisionIds.ToList(), filesList, baseRevision))
                {
                    return false;
                }
                foreach (var item in Editable.Editions)
                {
                    this.UpdateEditionsWithNewAuthors(connection, item, revisionAuthtorDict);
                }
            }

            this.UpdateBranches(forceSingleRepository, connection, revisions);
            this.Review.ApplyRevisionsToNewReview(this.Editable.RepositoryId, revisions);

            this.ticks = null;
            this.ticksToolTips = null;
            this.ExpandReview();

            if (this.RepositoryType == RepositoryType.TFS)
            {
                this.Review.WorkItems.RefreshWorkItems();
                this.Review.WorkItems.ShowRelatedWorkItems = true;
            }

            this.IsDirty = true;
            this.Editable.AllowFileAdd = false;
            ResetPositionsToLatest();
            UpdateControls();

            return true;
        }

        private void UpdateBranches(bool forceSingleRepository, VCConnection connection, IList<VCRevision> revisions)
        {
            if (VCConnectionHelper.HasFlatRevisionList(this.RepositoryType))
            {
                Editable.Branches = String.Empty;
                return;
            }

            var branchesResult = connection.GetBranches(Editable.EndEdition.Revisions.LastRevision);
            if (branchesResult.ResultType == VCOperationResultType.Success && branchesResult.Value != null)
            {
                Array.Sort(branchesResult.Value, StringComparer.CurrentCultureIgnoreCase);
                string newBranches = String.Join(", ", branchesResult.Value);

                if (Editable.Branches != newBranches)
                {
                    Editable.Branches = newBranches;
                }
            }
        }

        private void AppendNewEdition(RevisionSet revisionSet, string baseRevision, IList<VCRevisionChange> fileChanges)
        {
            // create the last edition
            Editable.Editions.Add(new ReviewEdition
            {
                EditionNo = (EndEdition.EditionNo + 1),
                Id = GuidHelper.NewGuid(),
                ReviewRepository = Editable,
                RowInfo = RowInfo.Now
            });
            EndEdition.Revisions = revisionSet;
            EndEdition.BaseRevision = baseRevision;
            EndEdition.FileItems.BeginUpdate();
            try
            {
                EndEdition.FileItems.Clear();
                foreach (var change in fileChanges)
                {
                    EndEdition.FileItems.Add(new FileItem
                    {
                        Id = GuidHelper.NewGuid(),
                        RelativePath = change.RelativeFilePath,
                        OldRelativePath = change.OldRelativeFilePath,
                        ReviewEdition = EndEdition,
                        Operation = change.ChangeType,
                        RowInfo = RowInfo.Now
                    });
                }
            }
            finally
            {
                EndEdition.FileItems.EndUpdate();
            }
        }

        private Dictionary<string, User> GetRevisionUserDictionary(IEnumerable<VCRevision> revisions)
        {
            User user;
            var authors = new Dictionary<string, User>();
            var usersCache = new Dictionary<string, User>();

            foreach (var revision in revisions)
            {
                // get author by name
                if (string.IsNullOrEmpty(revision.Author))
                {
                    continue;
                }

                if (!usersCache.TryGetValue(revision.Author, out user))
                {
                    user = UserHelper.GuessUser(this.Editable.Review.Project, revision.Author, true);
                    usersCache[revision.Author] = user;
                }

                if (user != null)
                {
                    authors[revision.Id] = user;
                }
            }
            return authors;
        }

        private bool UpdateEditionsWithNewAuthors(VCConnection connection, ReviewEdition edition, Dictionary<string, User> revisionAuthorDict)
        {
            User user;
            Dictionary<string, List<string>> filePathsDict = new Dictionary<string, List<string>>();

            // collect files list
            foreach (string revisionId in edition.Revisions.RevisionIds)
            {
                var changesResult = connection.GetChanges(new string[] { revisionId });
                if (changesResult.ResultType != VCOperationResultType.Success)
                    return false;

                foreach (var change in changesResult.Value)
                {
                    string filePath = change.RelativeFilePath.ToUpperInvariant();
                    List<string> revisionIds;
                    if (!filePathsDict.TryGetValue(filePath, out revisionIds))
                    {
                        revisionIds = new List<string>();
                        filePathsDict[filePath] = revisionIds;
                    }
                    revisionIds.Add(revisionId);
                }
            }

            // get revision where file was changed
            // choose author of file item
            foreach (var filePath in edition.FileItems)
            {
                List<string> revisionsByFilePath;
                if (!filePathsDict.TryGetValue(filePath.RelativePath.ToUpperInvariant(), out revisionsByFilePath))
                {
                    continue;
                }

                user = null;
                foreach (var revisionId in revisionsByFilePath)
                {
                    User authorUser;
                    revisionAuthorDict.TryGetValue(revisionId, out authorUser);
                    if (authorUser != null && (user == null || user == authorUser))
                    {
                        user = authorUser;
                        continue;
                    }
                    user = null;
                    break;
                }
                filePath.GuessedAssigneeId = user == null ? (Guid?)null : user.Id;
            }

            return true;
        }

        private bool ReplaceRevisions(List<string> revisionIds, List<string> fileChangePaths, string newEditionBaseRevisionId)
        {
            HashSet<string> changedFilePaths = new HashSet<string>(fileChangePaths.ConvertAll(path => path.ToUpperInvariant()));
            HashSet<string> knownRevisionIds = new HashSet<string>(revisionIds);
            HashSet<string> newRevisionIds = new HashSet<string>();
            Dictionary<string, string> baseRevisionByFirstRevision = new Dictionary<string, string>();

            using (var connection = VCConnectionFactory.CreateConnection(Editable.Repository))
            {
                var revisions = Editable.Editions.ToList().ConvertAll(edition =>
                    {
                        var list = edition.Revisions.RevisionIds.ToList();
                        list.RemoveAll(rev => !knownRevisionIds.Contains(rev));
                        list.ForEach(rev => newRevisionIds.Add(rev));
                        baseRevisionByFirstRevision[edition.Revisions.FirstRevision] = edition.BaseRevision;
                        return list;
                    });

                revisions.RemoveAll(list => list.Count == 0);

                if (revisions.Count == 0)
                {
                    revisions.Add(new List<string>());
                }

                int editionIndex = 0;
                int revisionIndex = 0;
                List<string> revisionToAdd = new List<string>();
                foreach (var item in revisionIds)
                {
                    if (editionIndex < revisions.Count && revisionIndex < revisions[editionIndex].Count && item == revisions[editionIndex][revisionIndex])
                    {
                        revisions[editionIndex].InsertRange(revisionIndex, revisionToAdd);
                        revisionIndex += revisionToAdd.Count + 1;
                        revisionToAdd.Clear();
                        if (revisionIndex >= revisions[editionIndex].Count)
                        {
                            editionIndex++;
                            revisionIndex = 0;
                        }
                    }
                    else if (!newRevisionIds.Contains(item))
                    {
                        revisionToAdd.Add(item);
                    }
                }

                revisions[revisions.Count - 1].AddRange(revisionToAdd);

                Editable.Editions.BeginUpdate();
                try
                {
                    Editable.Editions.Clear();
                    int newEditionIndex = 1;
                    foreach (var list in revisions)
                    {
                        if (list.Count == 0)
                        {
                            continue;
                        }
                        var changes = connection.GetChanges(list.ToArray());
                        if (changes.ResultType != VCOperationResultType.Success)
                        {
                            return false;
                        }
                        List<VCRevisionChange> fileChanges = changes.Value.ToList();
                        fileChanges.RemoveAll(filePath => !changedFilePaths.Contains(filePath.RelativeFilePath.ToUpperInvariant()));
                        if (fileChanges.Count != 0)
                        {
                            string baseRevision;
                            if (newEditionIndex == 1)
                            {
                                baseRevision = newEditionBaseRevisionId;
                            }
                            else if (!baseRevisionByFirstRevision.TryGetValue(list[0], out baseRevision) || string.IsNullOrEmpty(baseRevision))
                            {
                                var getParentRevisionResult = connection.GetParentRevisionId(list[0]);
                                if (getParentRevisionResult.ResultType != VCOperationResultType.Success)
                                {
                                    return false;
                                }
                                baseRevision = getParentRevisionResult.Value;
                            }

                            var edition = new ReviewEdition
                            {
                                Id = GuidHelper.NewGuid(),
                                EditionNo = newEditionIndex++,
                                ReviewRepository = reviewRepository,
                                BaseRevision = baseRevision,
                                Revisions = new RevisionSet(list.ToArray()),
                                RowInfo = RowInfo.Now
                            };
                            foreach (var fileChange in fileChanges)
                            {
                                edition.FileItems.Add(new FileItem
                                {
                                    Id = GuidHelper.NewGuid(),
                                    ReviewEdition = edition,
                                    Operation = fileChange.ChangeType,
                                    RelativePath = fileChange.RelativeFilePath,
                                    OldRelativePath = fileChange.OldRelativeFilePath,
                                    RowInfo = RowInfo.Now
                                });
                            }

                            Editable.Editions.Add(edition);
                        }
                    }
                    if (Editable.Editions.Count == 0)
                    {
                        var edition = new ReviewEdition
                        {
                            Id = GuidHelper.NewGuid(),
                            EditionNo = newEditionIndex++,
                            ReviewRepository = reviewRepository,
                            Revisions = new RevisionSet(string.Empty),
                            RowInfo = RowInfo.Now
                        };

                        Editable.Editions.Add(edition);
                    }
                    return true;
                }
                finally
                {
                    Editable.Editions.EndUpdate();
                }
            }
        }

        private void SetPositions(int? left, int? right, bool save)
        {
            if (left != null)
            {
                leftPosition = Math.Max((int)left, 0);
            }
            if (right != null)
            {
                rightPosition = Math.Min((int)right, Editable.Editions.Count);
            }
            if (leftPosition >= rightPosition)
            {
                leftPosition = Math.Max(rightPosition - 1, 0);
            }
            if (save)
            {
                ViewStateTracker.GetInstance().SetPosition(this.Editable.Id, LeftPosition, RightPosition);
            }
            this.UpdateControls();
            this.UpdateVisibleFilesAndHideCommand();
        }

        private void CalculateUnreadFileCount()
        {
            int minUnreadEditionNo = int.MaxValue;
            int unreadEditionIndex = -1;
            int count = 0;
            if (this.IsReviewer)
            {
                foreach (var item in GetAllFiles())
                {
                    int readEditionNo;
                    if (!UnreadTracker.Instance.FileItems.IsRead(item.GetFileItem(), out readEditionNo))
                    {
                        List<int> editionNumbers = item.GetEditionNumbers();
                        if (readEditionNo < 0)
                        {
                            readEditionNo = editionNumbers[editionNumbers.Count - 1] - 1;
                        }
                        else if (readEditionNo == item.GetFileItem().ReviewEdition.EditionNo)
                        {
                            readEditionNo--;
                        }
                        else
                        {
                            for (int i = editionNumbers.Count - 1; i >= 0; i--)
                            {
                                if (editionNumbers[i] > readEditionNo)
                                {
                                    readEditionNo = editionNumbers[i] - 1;
                                    break;
                                }
                            }
                        }
                        if (readEditionNo < minUnreadEditionNo)
                        {
                            minUnreadEditionNo = readEditionNo;
                        }
                        count++;
                    }
                }
                if (minUnreadEditionNo >= 0 && minUnreadEditionNo != int.MaxValue)
                {
                    for (int i = 0; i < Editable.Editions.Count; i++)
                    {
                        if (Editable.Editions[i].EditionNo > minUnreadEditionNo)
                        {
                            unreadEditionIndex = i;
                            break;
                        }
                    }
                }
            }
            unreadFileCount = count;
            lastUnreadEditionIndex = unreadEditionIndex;
        }

        private IEnumerable<FileItemEditionTrail> GetAllFiles()
        {
            Dictionary<string, FileItemEditionTrail> filesByPath = new Dictionary<string, FileItemEditionTrail>();
            if (this.Editable.Editions != null)
            {
                for (int i = this.Editable.Editions.Count - 1; i >= 0; i--)
                {
                    ReviewEdition edition = this.Editable.Editions[i];
                    foreach (var item in edition.FileItems)
                    {
                        string key = item.RelativePath.ToUpperInvariant();
                        FileItemEditionTrail info;
                        if (!filesByPath.TryGetValue(key, out info))
                        {
                            info = new FileItemEditionTrail(item);
                            filesByPath.Add(key, info);
                        }
                        info.GetEditionNumbers().Add(edition.EditionNo);
                    }
                }
            }
            return filesByPath.Values;
        }

        private void ExpandReview()
        {
            this.IsExpanded = true;
            this.Review.IsExpanded = true;
        }

        private sealed class FileItemEditionTrail
        {
            private FileItem fileItem;
            private List<int> editionNumbers;

            public FileItemEditionTrail(FileItem fileItem)
            {
                this.fileItem = fileItem;
                this.editionNumbers = new List<int>();
            }

            public FileItem GetFileItem()
            {
                return fileItem;
            }

            public List<int> GetEditionNumbers()
            {
                return editionNumbers;
            }
        }

        #region Delete
        private void DeleteFile()
        {
            if (Editable.Editions.Count == 0)
            {
                throw new InvalidOperationException();
            }

            FileItemViewModel fileItemViewModel = this.fileItems == null || this.fileItems.CurrentItem == null ? null : this.fileItems.CurrentItem as FileItemViewModel;
            
            if (fileItemViewModel != null)
            {
                FileItem file = null;
                foreach (var item in EndEdition.FileItems)
                {
                    if (item.Id == fileItemViewModel.Id)
                    {
                        file = item;
                        break;
                    }
                }

                if (file != null)
                {
                    EndEdition.FileItems.Remove(file);
                    IsDirty = true;
                    UpdateControls();
                }
            }
        }
        #endregion

        private void UpdateControls()
        {
            this.fileItemViewModels = null;
            this.OnPropertyChanged(null, "FileItemCount", "FileItemCountText", "FileItems", "CanDeleteFile", StringResolver.GetString(1489242527), "FileItemViewModels", "CanHideOrShowReadFiles", "HideOrShowCommandTitle", "ShowHideOrShowReadFilesCommand", StringResolver.GetString(1489242552), StringResolver.GetString(1489242529), StringResolver.GetString(1489242581), StringResolver.GetString(1489242617), StringResolver.GetString(1489242598), StringResolver.GetString(1489242381), StringResolver.GetString(1489242411), StringResolver.GetString(1489242462));
        }

        #region EnterNewChangesets
        private void EditFiles()
        {
            ChooseAndAddFiles(false);
        }

        private void ViewRevisions()
        {
            ShowRevisionsDialog(RevisionsDialogMode.View);
        }

        private bool CanExecuteDeleteFile()
        {
            return CanDeleteFile;
        }

        private bool CanEditRevisions()
        {
            return CanEditRevisionsRange;
        }
        #endregion
    }
}
