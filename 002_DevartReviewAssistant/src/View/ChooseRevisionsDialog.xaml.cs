/*
 * Lets the user pick version-control revisions (changesets or shelvesets), see the files those
 * revisions change, and tick the files to send back through an apply callback. The constructor
 * copies a Parameters object into fields and restores saved filter and window geometry. The Loaded
 * handler then fills the branch list, loads revisions into the grid and loads their file changes.
 * Selecting grid rows updates the RevisionItem.IsSelected flags, rebuilds the selected id list and
 * reloads the files, whose checked states drive the OK button and the select-all box. OK hands the
 * selected revisions and checked changes to the callback and may store the filter. Closing saves
 * the geometry and disposes the connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

using Devart.Common;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Properties;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.VersionControl;

namespace Devart.ReviewAssistant.View
{
    /// <summary>
	/// Interaction logic for ChooseRevisionsDialog.xaml
	/// </summary>
    public partial class ChooseRevisionsDialog : Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector
    {
        #region item classes
        /// <summary>
        /// One row of the changed-files list, pairing a VCRevisionChange with the check box state
        /// that decides whether the change is returned from SelectedRevisionChanges.
        /// </summary>
        class RevisionChangeItem : ViewModelBase
        {
            private bool isChecked;
            /// <summary>
            /// Raised from the IsChecked setter so the dialog can recount checked files; it is
            /// managed only through AddChangedHandler and RemoveChangedHandler.
            /// </summary>
            private EventHandler isCheckedChanged;
            private VCRevisionChange revisionChange;

            public bool IsChecked
            {
                get
                {
                    return isChecked;
                }
                set
                {
                    // Both notifications fire only on a real change, so setting the same value
                    // again does not trigger a recount.
                    if (isChecked != value)
                    {
                        isChecked = value;

                        // The dialog handler runs before PropertyChanged, so the OK button and
                        // select-all state are already recounted when the binding refreshes.
                        if (isCheckedChanged != null)
                            isCheckedChanged(this, EventArgs.Empty);

                        OnPropertyChanged("IsChecked");
                    }
                }
            }

            public VCRevisionChange RevisionChange
            {
                get
                {
                    return revisionChange;
                }
                set
                {
                    revisionChange = value;
                }
            }

            public string ChangeType
            {
                get
                {
                    // Picks the label from the change type plus whether an old path exists. For
                    // example, Added with an old path gives the added-and-moved text, and Removed
                    // with none gives the deleted text. Any other change type gives the moved
                    // text.
                    bool hasOldRelativeFilePath = !string.IsNullOrEmpty(RevisionChange.OldRelativeFilePath);

                    if (RevisionChange.ChangeType == FileItemOperation.Added)
                        return !hasOldRelativeFilePath ? Text.RevisionTypeAdded : Text.RevisionTypeAddedAndMoved;
                    if (RevisionChange.ChangeType == FileItemOperation.Removed)
                        return !hasOldRelativeFilePath ? Text.RevisionTypeDeleted : Text.RevisionTypeDeletedAndMoved;
                    else
                        return Text.RevisionTypeMoved;
                }
            }

            public string ShortOldRelativeFilePath
            {
                get
                {
                    // Yields null when there is no old path, so the move note appears only for
                    // renamed or moved files.
                    if (!string.IsNullOrEmpty(RevisionChange.OldRelativeFilePath))
                        return string.Format(Text.DataGridMove, PathHelper.GetShortOldRelativeFilePath(RevisionChange.RelativeFilePath, RevisionChange.OldRelativeFilePath));

                    return null;
                }
            }

            /// <summary>
            /// Combines the handler without a lock: if another thread replaced the delegate between
            /// the read and CompareExchange, the loop reads the new value and tries again.
            /// </summary>
            public void AddChangedHandler(EventHandler action)
            {
                var handler = isCheckedChanged;

                EventHandler original;
                do
                {
                    original = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Combine(original, action);
                    handler = System.Threading.Interlocked.CompareExchange(ref isCheckedChanged, newHandler, original);
                } while (handler != original);
            }

            /// <summary>
            /// Same retry loop as AddChangedHandler, but removes the handler; removing one that is
            /// not attached leaves the delegate unchanged.
            /// </summary>
            public void RemoveChangedHandler(EventHandler action)
            {
                var handler = isCheckedChanged;

                EventHandler original;
                do
                {
                    original = handler;
                    EventHandler newHandler = (EventHandler)Delegate.Remove(original, action);
                    handler = System.Threading.Interlocked.CompareExchange(ref isCheckedChanged, newHandler, original);
                } while (handler != original);
            }
        }

        /// <summary>
        /// An entry of the revision limit combo box; ToString returns the value rather than the
        /// description, and the one-argument constructor uses the value for both.
        /// </summary>
        private sealed class FilterOption
        {
            private readonly string description;
            private readonly string value;

            public FilterOption(string value)
                : this(value, value)
            {
            }

            public FilterOption(string value, string description)
            {
                this.value = value;
                this.description = description;
            }

            public string Description
            {
                get { return description; }
            }

            public string GetValue()
            {
                return value;
            }

            public override string ToString()
            {
                return value;
            }
        }

        /// <summary>
        /// Input bag for the constructor. A null AddedFilesPaths or SelectedRevisionIds is replaced
        /// by an empty collection there, and OnApply is called only in editable modes.
        /// </summary>
        public class Parameters
        {
            public Models.Repository Repository;
            public VCConnection VCConnection;
            public IList<string> AddedFilesPaths;
            public string AncestorRevisionId;
            public string DescendantRevisionId;
            public string[] SelectedRevisionIds;
            public bool CanChangeUseShelvesets;
            public RevisionsDialogMode DialogMode;
            /// <summary>
            /// Returns false to keep the dialog open after OK.
            /// </summary>
            public Func<VCRevisionChangeSet, bool> OnApply;
        }

        /// <summary>
        /// One row of the revisions grid. IsSelected holds the selection independently of the grid,
        /// so it survives reloads and is used to rebuild the grid selection.
        /// </summary>
        internal class RevisionItem : INotifyPropertyChanged
        {
            #region private members

            private bool _isSelected;
            private VCRevision _revision;
            private RevisionInfo _revisionInformation;

            #endregion

            #region public members

            public event PropertyChangedEventHandler PropertyChanged;

            public bool IsSelected
            {
                get
                {
                    return this._isSelected;
                }
                set
                {
                    if (value != this._isSelected)
                    {
                        this._isSelected = value;
                        OnPropertyChanged("IsSelected");
                    }
                }
            }

            /// <summary>
            /// Set only in View mode, where IsSelected stays false and this flag marks revisions
            /// that belong to the review.
            /// </summary>
            public bool IsIncludedInReview { get; set; }

            public RevisionInfo RevisionInformation
            {
                get
                {
                    return this._revisionInformation;
                }
                set
                {
                    if (!object.ReferenceEquals(value, this._revisionInformation))
                    {
                        this._revisionInformation = value;
                        OnPropertyChanged("RevisionInformation");
                    }
                }
            }

            public VCRevision Revision
            {
                get
                {
                    return this._revision;
                }
                set
                {
                    if (!object.ReferenceEquals(value, this._revision))
                    {
                        this._revision = value;
                        OnPropertyChanged("Revision");
                    }
                }
            }

            #endregion

            #region private helpers

            private void OnPropertyChanged(string propName)
            {
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
                }
            }

            #endregion
        }

        #endregion

        #region member fields

        private readonly Models.Repository repository;
        private readonly string rangeStartRevisionId;
        private readonly string rangeEndRevisionId;
        /// <summary>
        /// Decides whether the shelveset check box can be toggled; it is also shown when shelvesets
        /// are already in use.
        /// </summary>
        private readonly bool CanChangeUseShelvesets;
        private readonly IList<string> addedFilesPaths;
        private readonly Func<VCRevisionChangeSet, bool> onApply;
        private VCConnection connection;
        /// <summary>
        /// Result of the most recent version-control call. The Loaded handler closes the dialog
        /// when it is CommonError.
        /// </summary>
        private VCOperationResultType lastResultType;
        /// <summary>
        /// Limit that was last applied; the combo text is reverted to it when the typed text is not
        /// a valid non-negative number.
        /// </summary>
        private int currentRevisionLimit;
        /// <summary>
        /// Set while RefreshRevisions rebuilds the grid selection in code, so those selection
        /// events do not trigger another file load.
        /// </summary>
        private bool ignoreSelectionChange;
        private List<RevisionItem> revisionItems;
        private string[] selectedRevisionIds;
        /// <summary>
        /// While true, OnRevisionsSelectionChanged ignores grid selection changes.
        /// </summary>
        private bool isLoading;
        private CollectionViewSource source = new CollectionViewSource();
        /// <summary>
        /// The empty first option stands for limit 0, matching SetRevisionLimit, which shows empty
        /// text for a limit of 0 or less.
        /// </summary>
        private static readonly FilterOption[] limitOptions = new[]
        {
            new FilterOption(string.Empty),
            new FilterOption("100"),
            new FilterOption("200"),
            new FilterOption("500"),
            new FilterOption("1000")
        };

        /// <summary>
        /// Saved filter passed to the constructor. While it stays null, ProcessOkClick does not
        /// store a changed filter.
        /// </summary>
        private RevisionFilter currentFilter;
        private RevisionsDialogMode dialogMode;
        private IList<VCRevision> selectedRevisions;

        #endregion

        #region constructor

        public ChooseRevisionsDialog(Parameters parameters, RevisionFilter revisionFilter)
        {
            this.InitializeComponent();
            this.Loaded += this.ChooseRevisionsDialogLoaded;

            // The title depends on the mode and on the connection's current shelveset setting;
            // View mode keeps the plain changeset text.
            dialogMode = parameters.DialogMode;
            string title = Text.Changeset;
            string revisionTypeText = parameters.VCConnection.UseShelvesets ? Text.Shelveset : Text.Changeset;
            if (dialogMode == RevisionsDialogMode.Add)
                title = string.Format(Text.SelectElement_Title, revisionTypeText);
            else if (dialogMode == RevisionsDialogMode.Edit)
                title = string.Format(Text.EditReviewRevisions_Title, revisionTypeText);
            this.Title = title;

            repository = parameters.Repository;
            connection = parameters.VCConnection;
            rangeStartRevisionId = parameters.AncestorRevisionId;
            rangeEndRevisionId = parameters.DescendantRevisionId;
            CanChangeUseShelvesets = parameters.CanChangeUseShelvesets;
            addedFilesPaths = parameters.AddedFilesPaths ?? new List<string>();
            onApply = parameters.OnApply;
            // Sets the selection label from the initial ids before any revision is loaded; the
            // grid selection is restored later in the Loaded handler.
            SetSelectedRevisions(parameters.SelectedRevisionIds ?? new string[0]);

            // visibility changing ControlElements in some modes
            this.ownerColumn.Visibility = this.repository.Info.Type == RepositoryType.TFS ? Visibility.Visible : Visibility.Collapsed;
            this.branchPanel.Visibility = VCConnectionHelper.HasBranches(this.repository.Info.Type) ? Visibility.Visible : Visibility.Collapsed;
            this.actionColumn.Visibility = IsEditable ? Visibility.Visible : Visibility.Collapsed;
            source = new CollectionViewSource();

            foreach (FilterOption limitOption in limitOptions)
                this.limitComboBox.Items.Add(limitOption);

            // Passing null only rebuilds the author combo from the stored author list, so the
            // saved author below can be selected before any revision is fetched.
            UpdateAuthorFilter(null);

            if (revisionFilter != null)
            {
                this.authorComboBox.SelectedValue = revisionFilter.Author;
                this.branchComboBox.SelectedValue = revisionFilter.Branch;
                // Sets currentRevisionLimit and the combo text together; the first
                // RefreshRevisions then reads this text.
                SetRevisionLimit(revisionFilter.RevisionLimit);

                this.currentFilter = revisionFilter;
            }

            LoadGeometryOptions();

            this.Closed += this.ChooseRevisionsDialog_Closed;
            this.DataContext = this;

            UpdateReviewShelvesetOptions();
        }

        #endregion

        #region interface

        /// <summary>
        /// Built from the list items on each read, returning the changes whose check box is ticked
        /// in list order.
        /// </summary>
        public IList<VCRevisionChange> SelectedRevisionChanges
        {
            get
            {
                List<VCRevisionChange> result = new List<VCRevisionChange>();

                foreach (RevisionChangeItem item in this.filesList.Items)
                {
                    if (item.IsChecked)
                        result.Add(item.RevisionChange);
                }

                return result;
            }
        }

        public string[] SelectedRevisionIds
        {
            get { return selectedRevisionIds; }
        }

        /// <summary>
        /// Stores the ids and sets the label text, using the shelveset or changeset word and adding
        /// "s" when more than one id is given, for example "Changesets" for two ids.
        /// </summary>
        private void SetSelectedRevisions(string[] selectedRevisions)
        {
            this.selectedRevisionIds = selectedRevisions;

            var revisionSet = new RevisionSet(this.selectedRevisionIds);

            string revisionTypeText;
            if (revisionSet.IsShelveset())
                revisionTypeText = Properties.Resources.Shelveset;
            else
                revisionTypeText = Text.Changeset;

            if (selectedRevisionIds.Length > 1)
                revisionTypeText += "s";

            if (revisionSet.IsSpecified)
                this.selectionLabel.Content = string.Format(Text.ReviewElements_Selected, revisionTypeText);
            else
                this.selectionLabel.Content = string.Format(Text.ReviewElements_Existing, revisionTypeText);
        }

        public IList<VCRevision> SelectedRevisions
        {
            get { return this.selectedRevisions; }
        }

        /// <summary>
        /// Stores the list itself; UpdateSelectedRevisions later clears and refills it in place.
        /// </summary>
        private void SetSelectedRevisions(IList<VCRevision> revisions)
        {
            this.selectedRevisions = revisions;
        }

        public bool UseShelvesets
        {
            get { return this.connection.UseShelvesets; }

            // Switching changes the connection's mode, reloads revisions, then reloads files only
            // if some rows are still selected; otherwise it clears the file list and recounts so
            // OK becomes disabled.
            set
            {
                if (value != this.UseShelvesets)
                {
                    this.connection.UseShelvesets = value;                // reload revisions
                    RefreshRevisions();

                    if (this.revisionsGrid.SelectedItems.Count > 0)
                    {
                        LoadRevisionChanges(false);
                    }
                    else
                    {
                        // clear revisions paths source
                        this.filesList.ItemsSource = null;

                        UpdateRevisionChangeData();
                    }

                    UpdateReviewShelvesetOptions();
                }
            }
        }

        /// <summary>
        /// Add and Edit are editable; View only shows the revisions that belong to the review.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return dialogMode != RevisionsDialogMode.View;
            }
        }


        private string GetAuthorFilter()
        {
            return this.authorComboBox.Text;
        }

        private string GetBranchFilter()
        {
            return this.branchComboBox.Text;
        }

        private int GetRevisionLimitFilter()
        {
            return currentRevisionLimit;
        }

        /// <summary>
        /// The combo text is written only when the value changes, so an invalid text that falls
        /// back to the same limit stays as typed.
        /// </summary>
        private void SetRevisionLimit(int limit)
        {
            if (currentRevisionLimit != limit)
            {
                currentRevisionLimit = limit;
                this.limitComboBox.Text = currentRevisionLimit > 0 ? currentRevisionLimit.ToString() : string.Empty;
            }
        }

        #endregion


        #region private helpers

        /// <summary>
        /// Creates a connection from the repository only when none exists, for example after
        /// CloseVCConnection has cleared it.
        /// </summary>
        private VCConnection GetVCConnection()
        {
            if (connection == null)
                connection = VCConnectionFactory.CreateConnection(repository);
            return connection;
        }

        /// <summary>
        /// Disposes whatever connection is held, including one passed in through Parameters, and
        /// clears the field so a later call would create a new one.
        /// </summary>
        private void CloseVCConnection()
        {
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }

        /// <summary>
        /// An empty or non-numeric limit text gives a limit of 0.
        /// </summary>
        public RevisionFilter GetCurrentFilter()
        {
            int revisionLimit;
            if (!int.TryParse(this.limitComboBox.Text, out revisionLimit))
                revisionLimit = 0;

            return new RevisionFilter()
            {
                Author = this.authorComboBox.Text,
                Branch = this.branchComboBox.Text,
                RevisionLimit = revisionLimit
            };
        }

        protected override void OnClosed(System.EventArgs e)
        {
            this.CloseVCConnection();
            base.OnClosed(e);
        }

        /// <summary>
        /// The check box is shown only for repository types with shelvesets, and only when
        /// shelvesets are in use or may be switched. It can be changed only when switching is
        /// allowed, and it is ticked to match the connection.
        /// </summary>
        private void UpdateReviewShelvesetOptions()
        {
            bool isShelvesetsSupported = !object.ReferenceEquals(this.repository, null) && VCConnectionHelper.HasShelvesets(this.repository.Info.Type);

            this.shelvesetCheckBox.Visibility = (isShelvesetsSupported && (this.UseShelvesets || this.CanChangeUseShelvesets)) ? Visibility.Visible : Visibility.Collapsed;

            this.shelvesetCheckBox.IsEnabled = isShelvesetsSupported && this.CanChangeUseShelvesets;

            this.shelvesetCheckBox.IsChecked = (isShelvesetsSupported && this.UseShelvesets);
        }
        /// <summary>
        /// Обрабатывает событие кнопки "ОК"
        /// </summary>
        private void ProcessOkClick()
        {
            // Checking the OK button here keeps double-clicks and other callers from closing the
            // dialog while no file is checked.
            if (this.okButton.IsEnabled)
            {
                if (this.IsEditable)
                {
                    // Copies the list and reverses the copy, so the callback gets the revisions in
                    // the opposite order from the grid items.
                    List<VCRevision> selectedRevisions = new List<VCRevision>(this.SelectedRevisions);
                    selectedRevisions.Reverse();

                    Func<bool> load = new Func<bool>(() =>
                    {
                        return onApply(
                            new VCRevisionChangeSet(
                            selectedRevisions,
                            this.SelectedRevisionChanges));
                    });

                    // When the callback returns false the dialog stays open and the filter is not
                    // saved.
                    if (!DialogHelper.PerformWithWaitCursor<bool>(load))
                        return;
                    
                    int revisionLimit;
                    // Here an unparsable limit is stored as -1, whereas GetCurrentFilter uses 0.
                    if (!int.TryParse(this.limitComboBox.Text, out revisionLimit))
                        revisionLimit = -1;

                    RevisionFilter filter = new RevisionFilter(this.authorComboBox.Text, this.branchComboBox.Text, revisionLimit);
                    // Stores the filter for this repository only when a saved filter was passed in
                    // and the current one differs from it.
                    if ((this.currentFilter != null) && !filter.IsEquals(this.currentFilter))
                    {
                        ReviewAssistantOptions.Instance.ChooseRevisionDialogOptions.SetRevisionFilter(repository.Id, filter);
                        this.currentFilter = filter;
                    }
                }

                this.DialogResult = true;
                this.Close();
            }
        }

        /// <summary>
        /// Loads the changed files of the selected revisions
        /// </summary>
        /// <param name="selectAll"></param>
        /// <returns></returns>
        private bool LoadRevisionChanges(bool selectAll)
        {
            // Rebuilds the file list for the selected revision ids. When selectAll is false, files
            // the user had unchecked stay unchecked. When it is true, only files listed in
            // addedFilesPaths are checked. Returns false only when the version-control call
            // reports a result other than Success.
            List<RevisionChangeItem> loadedItems = new List<RevisionChangeItem>();
            RevisionSet revisionSet = new RevisionSet(this.selectedRevisionIds);
            // Starts as checked and is cleared by the first unchecked item;
            // UpdateRevisionChangeData sets it again from the final counts.
            this.selectAllCheckBox.IsChecked = true;
            bool succeeded = true;
            HashSet<string> excludedPaths = new HashSet<string>();

            // keep unchecked files unchecked unless all files are to be selected
            if ((this.filesList.ItemsSource != null) && !selectAll)
            {
                // Paths are compared upper-cased, so "src/a.cs" and "SRC/A.CS" count as the same
                // file when carrying over unchecked states.
                foreach (RevisionChangeItem item in this.filesList.ItemsSource)
                {
                    if (!item.IsChecked)
                        excludedPaths.Add(item.RevisionChange.RelativeFilePath.ToUpperInvariant());
                }
            }

            // With no revisions specified the list becomes empty and the method still returns
            // true.
            if (revisionSet.IsSpecified)
            {
                // Blocks the selection-changed path while files load.
                this.isLoading = true;
                try
                {
                    DialogHelper.PerformWithWaitCursor(new Action(() =>
                    {
                        VCOperationResult<VCRevisionChange[]> result = GetVCConnection().GetChanges(revisionSet.RevisionIds);
                        this.lastResultType = result.ResultType;
                        succeeded = result.ResultType == VCOperationResultType.Success;
                        if (succeeded)
                        {
                            foreach (VCRevisionChange change in result.Value)
                            {
                                RevisionChangeItem item = new RevisionChangeItem();
                                string path = change.RelativeFilePath.ToUpperInvariant();
                                // The addedFilesPaths lookup uses the upper-cased path, so it
                                // matches only entries stored in that form.
                                item.IsChecked = (selectAll && this.addedFilesPaths.Contains(path)) || (!selectAll && !excludedPaths.Contains(path));
                                if (!item.IsChecked)
                                    this.selectAllCheckBox.IsChecked = false;
                                item.RevisionChange = change;
                                // Attached after IsChecked is set, so setting the initial state
                                // does not trigger a recount for each item.
                                item.AddChangedHandler(this.RevisionChange_IsCheckedChanged);
                                loadedItems.Add(item);
                            }
                        }
                    }));
                }
                catch (Exception e)
                {
                    // Exceptions are reported instead of thrown; the list is still replaced with
                    // whatever items were built.
                    GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(e);
                }
                finally
                {
                    this.isLoading = false;
                }
            }

            this.filesList.ItemsSource = loadedItems;
            UpdateRevisionChangeData();

            return succeeded;
        }

        /// <summary>
        /// Counts files to set the buttons: with 3 files and 2 checked, OK is enabled and
        /// select-all is unchecked; with 0 files both are off.
        /// </summary>
        private void UpdateRevisionChangeData()
        {
            int count = 0;
            int checkedCount = 0;

            if (this.filesList.ItemsSource != null)
            {
                foreach (RevisionChangeItem item in this.filesList.ItemsSource)
                {
                    count++;
                    if (item.IsChecked)
                        checkedCount++;
                }
            }

            this.okButton.IsEnabled = checkedCount > 0;
            this.selectAllCheckBox.IsChecked = (checkedCount > 0) && (checkedCount == count);
        }

        private void RevisionChange_IsCheckedChanged(object sender, EventArgs e)
        {
            UpdateRevisionChangeData();
        }

        /// <summary>
        /// Fetches revisions with the current filter, builds a RevisionItem per revision, merges
        /// authors into the author filter and binds the grid through the CollectionViewSource.
        /// Returns false, leaving the grid untouched, when the fetch does not succeed; exceptions
        /// are handled by the caller.
        /// </summary>
        private bool LoadRevisions(int revisionLimit)
        {
            List<RevisionItem> revisionSource = new List<RevisionItem>();
            // Taken from the ids as they are when loading starts; they decide which loaded rows
            // start selected.
            HashSet<string> setRevisionIds = new HashSet<string>(); // selected/detected ids in begin of load
            if (this.selectedRevisionIds != null)
            {
                foreach (string revisionId in this.selectedRevisionIds)
                    setRevisionIds.Add(revisionId);
            }

            this.isLoading = true;

            VCOperationResult<VCRevision[]> result;
            try
            {
                VCRevisionsFilter filter = null;

                // Without an end revision the branch and author filters and the limit apply; with
                // a fixed start-to-end range only the range and the limit are used.
                if (this.rangeEndRevisionId == null)
                {
                    filter = new VCRevisionsFilter(this.rangeStartRevisionId, revisionLimit, this.GetBranchFilter(), this.GetAuthorFilter(), string.Empty);
                }
                else
                {
                    filter = new VCRevisionsFilter(this.rangeStartRevisionId, this.rangeEndRevisionId, revisionLimit);
                }

                result = GetVCConnection().GetRevisions(filter);
                this.lastResultType = result.ResultType;
            }
            finally
            {
                this.isLoading = false;
            }

            if (result.ResultType != VCOperationResultType.Success)
                return false;

            VCRevision[] revisions = result.Value;

            // get status information for revisions
            Dictionary<string, RevisionInfo> revisionStatus = Storage.Instance.GetRevisionsStatus(repository.Id, revisions);

            foreach (VCRevision revision in revisions)
            {
                RevisionItem item = new RevisionItem()
                {
                    Revision = revision,
                    IsSelected = this.IsEditable && setRevisionIds.Contains(revision.Id),
                };

                if (this.dialogMode == RevisionsDialogMode.View)
                    item.IsIncludedInReview = setRevisionIds.Contains(revision.Id);

                if (revisionStatus != null)
                {
                    RevisionInfo revisionInformation;
                    if (revisionStatus.TryGetValue(revision.Id, out revisionInformation))
                        item.RevisionInformation = revisionInformation;
                    else
                        item.RevisionInformation = null;
                }

                revisionSource.Add(item);
            }

            UpdateAuthorFilter(revisions);
            this.source.Source = revisionSource;
            this.revisionsGrid.ItemsSource = this.source.View;
            // Kept alongside the view so selection handling can walk every item, including ones
            // the view might not show.
            this.revisionItems = revisionSource;

            // if no items found
            if (revisionSource.Count > 0)
            {
                this.emptyMessage.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.emptyMessage.Visibility = Visibility.Visible;
                // The not-found text gains the "From" word when a start revision limits the range.
                this.emptyMessage.Text = string.Format(Text.Dialog_SearchDataNotFound, !string.IsNullOrEmpty(rangeStartRevisionId) ? Text.From + " " : string.Empty);
            }

            return true;
        }

        /// <summary>
        /// Reloads the revisions under a wait cursor and then rebuilds the grid selection from
        /// IsSelected. Limit text: empty gives 0; text that is not a number or is negative, for
        /// example "-5" with a current limit of 100, falls back to 100.
        /// </summary>
        private bool RefreshRevisions()
        {
            return DialogHelper.PerformWithWaitCursor<bool>(new Func<bool>(() =>
            {
                int revisionLimit;
                if (string.IsNullOrEmpty(this.limitComboBox.Text))
                    revisionLimit = 0;
                else if (!int.TryParse(this.limitComboBox.Text, out revisionLimit) || revisionLimit < 0)
                    revisionLimit = GetRevisionLimitFilter();

                SetRevisionLimit(revisionLimit);

                this.ignoreSelectionChange = true;
                bool loaded = false;
                try
                {
                    // An exception is reported and leaves loaded false, but the selection rebuild
                    // below still runs on the existing items.
                    loaded = LoadRevisions(revisionLimit);
                }
                catch (Exception e)
                {
                    GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(e);
                }

                // The selection is rebuilt inside a begin/end bracket with ignoreSelectionChange
                // set, so Revisions_SelectionChanged does not queue a reload for these changes.
                this.revisionsGrid.BeginSelectionUpdate();
                try
                {
                    this.revisionsGrid.SelectedItems.Clear();
                    foreach (RevisionItem item in this.revisionsGrid.Items)
                    {
                        if (item.IsSelected)
                            this.revisionsGrid.SelectedItems.Add(item);
                    }
                }
                finally
                {
                    this.revisionsGrid.EndSelectionUpdate();
                    this.ignoreSelectionChange = false;
                }

                return loaded;
            }));
        }

        /// <summary>
        /// Returns true at once for repository types without branches. Otherwise it loads the
        /// branch list, sorted, after an empty entry. On failure the combo holds only the empty
        /// entry and false stops the Loaded handler from loading revisions.
        /// </summary>
        private bool InitializeRevisionFilter()
        {
            if (!VCConnectionHelper.HasBranches(GetVCConnection().RepositoryInfo.Type))
                return true;

            List<string> branches = new List<string>();

            bool success;
            {
                var result = GetVCConnection().GetBranches((string)null);
                lastResultType = result.ResultType;
                success = result.ResultType == VCOperationResultType.Success;
                if (success)
                {
                    branches.AddRange(result.Value);
                    branches.Sort();
                }
            }

            this.branchComboBox.BeginInit();
            this.branchComboBox.Items.Clear();
            this.branchComboBox.Items.Add(string.Empty);
            foreach (string branchPath in branches)
            {
                if (!string.IsNullOrEmpty(branchPath))
                    this.branchComboBox.Items.Add(branchPath);
            }
            this.branchComboBox.EndInit();
            return success;
        }

        /// <summary>
        /// Adds the non-empty field values of the given revisions to the stored list, trims the
        /// list, then refills the combo with an empty entry followed by the sorted non-empty
        /// values. With null revisions it only refills the combo. The typed text is read first and
        /// written back at the end because clearing the items can change it.
        /// </summary>
        private void MergeSourceFilter(VCRevision[] revisions, ItemCollection<string> sourceFilter, ComboBox comboFrom, Func<VCRevision, string> fieldSelector)
        {
            string text = comboFrom.Text;
            if (revisions != null)
            {
                sourceFilter.BeginUpdate();
                try
                {
                    // newSource is a snapshot of the stored list before merging; currentSource
                    // collects the merged values. Values in the second but not the first are
                    // appended to the stored list.
                    HashSet<string> newSource = new HashSet<string>(sourceFilter);
                    HashSet<string> currentSource = new HashSet<string>(sourceFilter);
                    foreach (VCRevision revision in revisions)
                    {
                        string fVal = fieldSelector(revision);
                        if (!string.IsNullOrEmpty(fVal))
                        {
                            if (!currentSource.Contains(revision.Author))
                                currentSource.Add(fVal);
                        }
                    }

                    foreach (string newItem in currentSource)
                    {
                        if (!newSource.Contains(newItem))
                            sourceFilter.Add(newItem);
                    }

                    // The cap is at least 20 entries. Removal starts at the front and skips
                    // entries equal to the current combo text: with a cap of 20, 22 entries and
                    // the text at index 0, the entries at indices 1 and 2 are removed.
                    int maxRemainingItems = Math.Max(20, currentSource.Count);
                    int index = 0;
                    while (sourceFilter.Count > maxRemainingItems && index < sourceFilter.Count)
                    {
                        if (sourceFilter[index] == text)
                        {
                            index++;
                        }
                        else
                        {
                            sourceFilter.RemoveAt(index);
                        }
                    }
                }
                finally
                {
                    sourceFilter.EndUpdate();
                }
            }

            List<string> sortedSource = new List<string>(sourceFilter);
            sortedSource.Sort();

            comboFrom.BeginInit();
            comboFrom.Items.Clear();
            comboFrom.Items.Add(string.Empty);
            foreach (string item in sortedSource)
            {
                if (!string.IsNullOrEmpty(item))
                    comboFrom.Items.Add(item);
            }
            comboFrom.EndInit();

            comboFrom.Text = text;
        }

        /// <summary>
        /// Updates the author filter combo box with revisions data
        /// </summary>
        /// <param name="revisions"></param>
        private void UpdateAuthorFilter(VCRevision[] revisions)
        {
            // Without a repository the stored author list is not touched and the combo keeps its
            // items.
            if (repository != null)
            {
                RevisionFilterOptions filterOptions = ReviewAssistantOptions.Instance.RevisionFilterOptions;
                // Brackets the merge with BeginUpdate and EndUpdate on the shared options;
                // EndUpdate runs even when the merge throws.
                filterOptions.BeginUpdate();

                try
                {
                    MergeSourceFilter(revisions, filterOptions.GetAuthors(repository.Info.Type), this.authorComboBox, e => e.Author);
                }
                finally
                {
                    filterOptions.EndUpdate();
                }
            }
        }

        /// <summary>
        /// Refills SelectedRevisions from the IsSelected flags in revisionItems order. When asked,
        /// it also rewrites the id list in reverse order: rows r3, r2, r1 all selected give ids r1,
        /// r2, r3.
        /// </summary>
        private void UpdateSelectedRevisions(bool updateSelectedRevisions)
        {
            // The list is created once and then cleared and refilled, so a reference returned
            // earlier by SelectedRevisions sees the new contents.
            if (SelectedRevisions == null)
                SetSelectedRevisions(new List<VCRevision>());
            else
                SelectedRevisions.Clear();

            if (revisionItems != null)
            {
                foreach (RevisionItem item in revisionItems)
                {
                    if (item.IsSelected)
                        SelectedRevisions.Add(item.Revision);
                }
            }

            if (updateSelectedRevisions)
            {
                string[] selectedIds = new string[SelectedRevisions.Count];

                int index = selectedIds.Length - 1;
                foreach (VCRevision revision in SelectedRevisions)
                {
                    selectedIds[index] = revision.Id;
                    index--;
                }

                SetSelectedRevisions(selectedIds);
            }
        }

        /// <summary>
        /// Syncs IsSelected with the grid selection, then in editable modes rebuilds the selected
        /// ids and reloads the files while keeping unchecked files unchecked. Runs on the
        /// dispatcher after the selection event, not inside it.
        /// </summary>
        private void RevisionsSelectionChanged()
        {
            // Starts with every row and removes the grid selection, so what remains must be marked
            // unselected.
            HashSet<RevisionItem> allItems = new HashSet<RevisionItem>(revisionItems);

            foreach (RevisionItem item in this.revisionsGrid.SelectedItems)
            {
                allItems.Remove(item);
            }

            // moves items outside of UI selection to unselected
            foreach (RevisionItem item in allItems)
            {
                if (item.IsSelected)
                    item.IsSelected = false;
            }

            if (revisionsGrid.SelectedItems.Count > 0)
            {
                foreach (RevisionItem selected in revisionsGrid.SelectedItems)
                {
                    // If Escape is held while the selection is processed, all grid-selected rows
                    // are marked unselected and the loop stops, so those rows are dropped from the
                    // chosen revisions.
                    if (EscapeHelper.IsEscapePressed())
                    {
                        foreach (RevisionItem revisionItem in revisionsGrid.SelectedItems)
                        {
                            revisionItem.IsSelected = false;
                        }
                        break;
                    }

                    if (!selected.IsSelected)
                        selected.IsSelected = true;
                }
            }

            if (IsEditable)
            {
                UpdateSelectedRevisions(true);
                LoadRevisionChanges(false);
            }

            // Read after the possible reload, so the no-files text reflects the new list.
            this.noFilesText.Visibility = this.filesList.Items.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Skips updates during a load and before the window is visible, and reports exceptions
        /// instead of letting them leave the dispatcher callback.
        /// </summary>
        private void OnRevisionsSelectionChanged()
        {
            if (this.isLoading || !this.IsVisible)
                return;

            try
            {
                DialogHelper.PerformWithWaitCursor(new Action(this.RevisionsSelectionChanged));
            }
            catch (Exception e)
            {
                GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(e);
            }
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Order matters: branches first, then revisions, and only if both succeed the files, with
        /// all added files checked when addedFilesPaths is not empty. A CommonError from any of
        /// these calls closes the dialog.
        /// </summary>
        void ChooseRevisionsDialogLoaded(object sender, RoutedEventArgs e)
        {
            if (this.repository == null)
                throw new InvalidOperationException(Properties.Resources.ChooseRevisionsDialogCannotLoad);


            if (InitializeRevisionFilter() && RefreshRevisions())
                LoadRevisionChanges((addedFilesPaths.Count > 0));


            if (lastResultType == VCOperationResultType.CommonError)
                this.Close();


            // Fills SelectedRevisions from the preselected rows without rewriting the ids passed
            // in.
            UpdateSelectedRevisions(false);


            if (this.SelectedRevisionIds.Length != 0)
            {
                // Deferred to Loaded priority so the grid has created its rows before the
                // selection is scrolled and focused.
                this.revisionsGrid.Dispatcher.BeginInvoke(new Action(this.RestoreRevisionSelection), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }

        /// <summary>
        /// Scrolls to the last selected row, starts an edit on its first cell through the grid's
        /// non-public StartEdit method, then re-adds every other previously selected row and
        /// finally scrolls back to the first. Exceptions are reported, not thrown.
        /// </summary>
        private void RestoreRevisionSelection()
        {
            if (this.revisionsGrid.SelectedItems.Count == 0)
                return;

            RevisionItem firstItem = this.revisionsGrid.SelectedItems[0] as RevisionItem;
            RevisionItem lastItem = this.revisionsGrid.SelectedItems[this.revisionsGrid.SelectedItems.Count - 1] as RevisionItem;

            this.revisionsGrid.ScrollIntoView(lastItem);

            // Forces layout after scrolling so the row container for lastItem exists and
            // ContainerFromItem can find it.
            this.revisionsGrid.UpdateLayout();

            DependencyObject container = this.revisionsGrid.ItemContainerGenerator.ContainerFromItem(lastItem);
            if (container != null)
            {
                try
                {
                    DataGridCell cell = (VisualTreeHelperEx.cse<DataGridCellsPresenter>(container).ItemContainerGenerator.ContainerFromIndex(0) as DataGridCell);
                    if (cell != null)
                    {
                        var startEdit = typeof(CustomDataGrid).GetMethod("StartEdit", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);


                        // The selection is copied before StartEdit runs so the other rows can be
                        // added back afterwards.
                        List<RevisionItem> list = new List<RevisionItem>();
                        foreach (object item in this.revisionsGrid.SelectedItems)
                        {
                            list.Add(item as RevisionItem);
                        }
                        this.revisionsGrid.BeginSelectionUpdate();
                        try
                        {
                            startEdit.Invoke(this.revisionsGrid, new object[]
                            {
                                cell, false, true, false
                            });
                            foreach (RevisionItem item in list)
                            {
                                if (item != lastItem)
                                    this.revisionsGrid.SelectedItems.Add(item);
                            }
                        }
                        finally
                        {
                            this.revisionsGrid.EndSelectionUpdate();
                        }
                    }
                }
                catch (Exception ex)
                {
                    GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex, "SelectRevisionsDialog.RevisionsLoaded");
                }
            }

            this.revisionsGrid.ScrollIntoView(firstItem);
        }


        /// <summary>
        /// The reaction is posted at Background priority, so it runs after the selection change
        /// finishes and after queued layout work.
        /// </summary>
        private void Revisions_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.ignoreSelectionChange)
            {
                this.revisionsGrid.Dispatcher.BeginInvoke(
                    new Action(() => { this.OnRevisionsSelectionChanged(); }),
                    System.Windows.Threading.DispatcherPriority.Background
                );
            }
        }

        private void RefreshRevisions_Click(object sender, RoutedEventArgs e)
        {
            RefreshRevisions();
        }

        /// <summary>
        /// Sets every file to the select-all state; each change fires the recount, so the OK button
        /// follows.
        /// </summary>
        private void SelectAllFiles_Click(object sender, RoutedEventArgs e)
        {
            if (this.filesList != null)
            {
                bool selected = this.selectAllCheckBox.IsChecked.Value;

                foreach (RevisionChangeItem item in this.filesList.Items)
                {
                    item.IsChecked = selected;
                }

                this.filesList.Items.Refresh();
            }
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            this.ProcessOkClick();
        }

        private void Shelveset_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the UseShelvesets setter, which reloads revisions and files when the
            // value differs.
            this.UseShelvesets = this.shelvesetCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// In View mode a double-click does nothing; otherwise it acts like OK.
        /// </summary>
        private void RowDoubleClick(object sender, RoutedEventArgs args)
        {
            if (this.IsEditable)
            {
                this.ProcessOkClick();
            }
        }

        void ChooseRevisionsDialog_Closed(object sender, EventArgs e)
        {
            SaveGeometryOptions();
        }

        /// <summary>
        /// Turns the current pixel heights into star values, so the split ratio is kept on resize
        /// and these values are the ones SaveGeometryOptions stores.
        /// </summary>
        private void Grid_LayoutUpdated(object sender, EventArgs e)
        {
            this.revisionsRow.Height = new GridLength(this.revisionsRow.ActualHeight, GridUnitType.Star);
            this.filesRow.Height = new GridLength(this.filesRow.ActualHeight, GridUnitType.Star);
        }

        /// <summary>
        /// The window size is stored only when not maximized, so the last normal size is kept for
        /// the next time the dialog opens.
        /// </summary>
        private void SaveGeometryOptions()
        {
            var chooseRevisionOptions = ReviewAssistantOptions.Instance.ChooseRevisionDialogOptions;
            if (this.WindowState == WindowState.Maximized)
            {
                chooseRevisionOptions.Maximize = true;
            }
            else
            {
                chooseRevisionOptions.Maximize = false;
                chooseRevisionOptions.WindowSize = new Size(this.Width, this.Height);
            }
            chooseRevisionOptions.RevisionsRowHeight = this.revisionsRow.Height.Value;
            chooseRevisionOptions.FilesRowHeight = this.filesRow.Height.Value;
        }

        /// <summary>
        /// A stored maximized flag wins over a stored size; a size is applied only when both sides
        /// are positive, and row heights only when positive.
        /// </summary>
        private void LoadGeometryOptions()
        {
            Size size = ReviewAssistantOptions.Instance.ChooseRevisionDialogOptions.WindowSize;
            if (ReviewAssistantOptions.Instance.ChooseRevisionDialogOptions.Maximize)
            {
                this.WindowState = WindowState.Maximized;
            }
            else if (!size.IsEmpty)
            {
                if (size.Height > 0 && size.Width > 0)
                {
                    this.Width = size.Width;
                    this.Height = size.Height;
                }
            }
            if (ReviewAssistantOptions.Instance.ChooseRevisionDialogOptions.RevisionsRowHeight > 0)
            {
                this.revisionsRow.Height = new GridLength(ReviewAssistantOptions.Instance.ChooseRevisionDialogOptions.RevisionsRowHeight, GridUnitType.Star);
            }
            if (ReviewAssistantOptions.Instance.ChooseRevisionDialogOptions.FilesRowHeight > 0)
            {
                this.filesRow.Height = new GridLength(ReviewAssistantOptions.Instance.ChooseRevisionDialogOptions.FilesRowHeight, GridUnitType.Star);
            }
        }

        private void revisionChanges_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only when the list gains focus with Alt held and nothing is selected: selects the
            // first file and moves focus to its row.
            if (this.filesList.SelectedIndex < 0 && this.filesList.HasItems && (e.KeyboardDevice.Modifiers & ModifierKeys.Alt) != ModifierKeys.None)
            {
                this.filesList.SelectedIndex = 0;
                UIElement item = this.filesList.ItemContainerGenerator.ContainerFromItem(this.filesList.SelectedItem) as UIElement;
                if (item != null)
                    FocusHelper.Focus(item);
            }
        }

        private void revisionChanges_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.filesList.SelectedItems != null)
            {
                if (e.Key == Key.Space)
                {
                    // Space over the selected files: if none of them is checked, all are checked;
                    // otherwise all of them become unchecked. The key is marked handled either
                    // way.
                    int number = 0;
                    foreach (RevisionChangeItem item in this.filesList.SelectedItems)
                    {
                        if (item.IsChecked)
                            number++;
                    }

                    bool someChecked = number <= this.filesList.SelectedItems.Count;
                    bool allUnChecked = number == 0;
                    foreach (RevisionChangeItem item in this.filesList.SelectedItems)
                    {
                        if (allUnChecked)
                            item.IsChecked = true;
                        else if (someChecked)
                            item.IsChecked = false;
                    }

                    e.Handled = true;
                }
            }
        }

        private void revisionChanges_MouseUp(object sender, MouseButtonEventArgs e)
        {
            CheckBox control = e.OriginalSource as CheckBox;
            // Acts only when the clicked check box belongs to a row that is part of the selection.
            if (control != null && control.DataContext is RevisionChangeItem && this.filesList.SelectedItems != null && this.filesList.SelectedItems.Contains(control.DataContext))
            {
                RevisionChangeItem selectedChangeItem = control.DataContext as RevisionChangeItem;
                foreach (RevisionChangeItem item in this.filesList.SelectedItems)
                {
                    if (item != selectedChangeItem)
                    {
                        // Each other selected row gets the opposite of the clicked box's IsChecked
                        // value as read at mouse-up.
                        item.IsChecked = !control.IsChecked.Value;
                    }
                }
            }
        }

        #endregion
    }

    
}
