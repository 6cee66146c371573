/*
 * A WPF control where the user picks a report type, a project and a date range, then sees the
 * result in a grid or a paged viewer and can print it. The constructor subscribes to the storage
 * project events, sets up the grid view and the default dates, and makes the control its own
 * binding source. LoadProjects rebuilds the project list whenever storage changes.
 * GetReportButton_Click builds a ReportParameters object; for code coverage it first reads
 * revisions from version control through ReadRevisionsData. It then queries Storage and swaps the
 * DataViewer. The last parameters are kept in _reportParameters, and PrintButton_Click uses them
 * for the caption.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using Devart.ReviewAssistant.Common;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Models;
using Devart.ReviewAssistant.Store;
using Devart.ReviewAssistant.View;
using Devart.ReviewAssistant.VersionControl;
using VCOperationResultType = Devart.ReviewAssistant.VersionControl.VCOperationResultType;

namespace Devart.ReviewAssistant.Reports {
  /// <summary>
  /// Interaction logic for ReportsControl.xaml
  /// </summary>
  internal sealed partial class ReportsControl : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged {
    /// <summary>
    /// Built lazily by the ReportTypes getter, and its CurrentChanged event enables or disables the
    /// date editors.
    /// </summary>
    private CollectionView _reportTypes;
    private CollectionView _projects;
    /// <summary>
    /// Parameters of the last report requested, with EndDate moved back to the day the user chose;
    /// PrintButton_Click reads them, and they stay null until a report has been requested.
    /// </summary>
    private ReportParameters _reportParameters;
    /// <summary>
    /// Set by LoadProjects to true only when at least one project owned by the user was found;
    /// InfoMessage and IsGettingReportAllowed read it.
    /// </summary>
    private bool _getReportAllowed;
    private DataViewer _dataViewer;

    public ReportsControl() {
      // This is a static DevExpress setting, so it applies to every grid control and not only to
      // this one.
      DataControlBase.AllowInfiniteGridSize = true;
      // Both storage events lead to LoadProjects, so the project list follows any change in
      // storage.
      Storage.Instance.Projects.DataChanged += OnProjectsDataChanged;
      Storage.Instance.Projects.Changed.AddHandler(this, OnProjectsChanged);

      this.InitializeComponent();

      // Should be before LoadProjects since it changes DataContext to this control.
      var ev = new CustomTableView {VerticalScrollbarVisibility = System.Windows.Controls.ScrollBarVisibility.Auto, ShowIndicator = false};
      ev.ShowGroupPanel = false;
      ev.AutoWidth = true;
      this.CustomTableView.View = ev;
      // Both hosts stay hidden until a DataViewer is assigned and shows one of them.
      this.CustomTableView.Visibility = Visibility.Collapsed;
      this.WinFormsHost.Visibility = Visibility.Collapsed;
      this.DataContext = this;
      // In the first three days of a month the default range is the whole previous month, because
      // the current month has barely started. Example: on March 2 the start is March 1 minus one
      // month, which is February 1; in a 28-day February the end is February 1 plus 27 days, which
      // is February 28.
      if(DateTime.Today.Day <= 3) {
        this.StartDateEdit.DateTime = ReportsControl.NewReportStartDate.AddMonths(-1);
        this.EndDateEdit.DateTime =
          this.StartDateEdit.DateTime.AddDays(DateTime.DaysInMonth(this.StartDateEdit.DateTime.Year, this.StartDateEdit.DateTime.Month) - 1);
      }

      // The upper limit is the moment of construction, so the focus handlers below refresh it;
      // otherwise a control left open past midnight would not accept the new day.
      SetDateMaxValues();
      StartDateEdit.GotFocus += StartDateEditGotFocus;
      EndDateEdit.GotFocus += EndDateEditGotFocus;
      this.StartDateEdit.MaskUseAsDisplayFormat = true;
      this.EndDateEdit.MaskUseAsDisplayFormat = true;
    }

    public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "We use this field from XAML as Binding source.")]
    public static DateTime NewReportStartDate {
      // First day of the current month: on the 17th, Today plus (1 - 17) days gives the 1st.
      get { return DateTime.Today.AddDays(1 - DateTime.Today.Day); }
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "We use this field from XAML as Binding source.")]
    public DataViewer DataViewer {
      get { return this._dataViewer; }
      // The old viewer is hidden before the new one is shown, so only one host is visible at a
      // time; assigning null just hides the current viewer. HasDataViewer is derived from this
      // property, so it is notified here too.
      set {
        if(this._dataViewer != null) {
          this._dataViewer.Hide();
        }
        this._dataViewer = value;
        if(this._dataViewer != null) {
          this._dataViewer.Show();
        }
        this.OnPropertyChanged("DataViewer");
        this.OnPropertyChanged("HasDataViewer");
      }
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "We use this field from XAML as Binding source.")]
    public bool HasDataViewer {
      get { return this.DataViewer != null; }
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "We use this field from XAML as Binding source.")]
    public string InfoMessage {
      // Bindings refresh this text only because LoadProjects raises a change for InfoMessage.
      get { return IsGettingReportAllowed ? UIResources.ReportsControlInfoMessage : UIResources.ReportsControlErrorMessage; }
    }

    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "We use this field from XAML as Binding source.")]
    public bool IsGettingReportAllowed {
      get { return this._getReportAllowed; }
    }

    /// <summary>
    /// The getter loads the list the first time it is read. LoadProjects sometimes writes the field
    /// directly, so it raises the Projects notification itself at the end.
    /// </summary>
    public CollectionView Projects {
      get {
        if(this._projects == null) {
          LoadProjects();
        }
        return this._projects;
      }
      private set {
        this._projects = value;
        this.OnPropertyChanged("Projects");
      }
    }

    public CollectionView ReportTypes {
      get {
        if(this._reportTypes == null) {
          List<EnumDescription<ReportType>> reportTypes = EnumDescription<ReportType>.GetAllDescriptions().ToList();
          // Items are sorted by their description text. The handler is attached after
          // construction, so the initial current item does not trigger ReportTypesCurrentChanged.
          this._reportTypes = new ListCollectionView(reportTypes.OrderBy(p => p.Description).ToList());
          this._reportTypes.CurrentChanged += this.ReportTypesCurrentChanged;
        }
        return this._reportTypes;
      }
    }

    /// <summary>
    /// Reads the DevExpress view's non-public "containerManager" field by reflection; returns null
    /// if there is no view or the field is not found on the view's type.
    /// </summary>
    public FloatingContainer FilterContainer {
      get {
        DataViewBase view = this.CustomTableView.View;
        if(view == null) {
          return null;
        }
        System.Reflection.FieldInfo fi = this.CustomTableView.View.GetType().GetField("containerManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        if(fi == null) {
          return null;
        }
        return fi.GetValue(view) as DevExpress.Xpf.Core.FloatingContainer;
      }
    }

    /// <summary>
    /// Only repositories that are not deleted and are of a local type are checked. At the first
    /// working directory that does not exist, an error message names the repository and path, and
    /// the method returns false without checking the rest.
    /// </summary>
    private static bool ValidateRepositoriesPath(List<Project> projects) {
      foreach(Project project in projects) {
        foreach(Repository repository in project.Repositories) {
          if(!repository.IsDeleted) {
            if(VCConnectionHelper.IsLocalRepository(repository.Info.Type)) {
              if(!Directory.Exists(repository.WorkingDirectory)) {
                string message = UIResources.ReportsControlRepositoryIsNotAccessible;
                MessageWindow.Show(
                  String.Format(CultureInfo.InvariantCulture, message, repository.Description, repository.WorkingDirectory), MessageIconType.Error);
                return false;
              }
            }
          }
        }
      }
      return true;
    }

    private void SetDateMaxValues() {
      this.StartDateEdit.MaxValue = DateTime.Now;
      this.EndDateEdit.MaxValue = DateTime.Now;
    }

    /// <summary>
    /// Review status and user status reports ignore the date range, so both date editors are
    /// disabled for them and enabled for every other type.
    /// </summary>
    private void ReportTypesCurrentChanged(object sender, EventArgs e) {
      ReportType reportType = this.ReportTypes.CurrentItem.As<EnumDescription<ReportType>>().Value;
      if((reportType == ReportType.ReviewStatus) || (reportType == ReportType.UserStatus)) {
        this.StartDateEdit.IsEnabled = false;
        this.EndDateEdit.IsEnabled = false;
      } else {
        this.StartDateEdit.IsEnabled = true;
        this.EndDateEdit.IsEnabled = true;
      }
    }

    /// <summary>
    /// Handles the storage projects changed event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="Devart.ReviewAssistant.Store.ItemChangesEventArgs{Project}"/> instance containing the event data.</param>
    private void OnProjectsChanged(object sender, ItemChangesEventArgs<Project> e) {
      LoadProjects();
    }

    /// <summary>
    /// Handles data changed event.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">Event arguments.</param>
    private void OnProjectsDataChanged(object sender, EventArgs e) {
      LoadProjects();
    }

    /// <summary>
    /// Gathers projects for reports and updates control state.
    /// </summary>
    private void LoadProjects() {
      // Keeps only the projects where the current user's role is Owner. When the project filter is
      // Specified, the storage's current project becomes the preferred selection if it is among
      // them.
      List<Project> projectsToDisplay = new List<Project>();
      Project preferredProject = null;
      Project defaultProject = null;
      Project prevProject = null;

      // The selection is captured before the list is replaced, so it can be restored below.
      if(this._projects != null) {
        prevProject = this._projects.CurrentItem as Project;
      }

      if(ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter.FilterType == ProjectFilterType.Specified) {
        defaultProject = Storage.Instance.CurrentProject;
      }

      foreach(Project p in Storage.Instance.Projects.Items) {
        if(Storage.Instance.Projects.GetProjectUserRole(p.Id) != null) {
          if(Storage.Instance.Projects.GetProjectUserRole(p.Id).Value == ProjectRole.Owner) {
            projectsToDisplay.Add(p);
            if((defaultProject != null) && (p.Id == defaultProject.Id)) {
              preferredProject = p;
            }
          }
        }
      }

      // With no owned projects, the viewer and message are cleared, the info label is shown and
      // getting a report is disallowed; the empty list is still assigned so bindings have a
      // collection.
      if(projectsToDisplay.Count == 0) {
        this.DataViewer = null;
        this.InfoLabel.Visibility = Visibility.Visible;
        this.MessageLabel.Content = null;
        this._getReportAllowed = false;
        this._projects = new ListCollectionView(projectsToDisplay);
      } else {
        this._getReportAllowed = true;
        // The placeholder entry for all repositories is inserted after sorting, so it always stays
        // at index 0. Elsewhere in this class, a project whose Id is Guid.Empty is treated as
        // meaning all projects.
        Project p1 = new Project {Name = UIResources.ReportsControlAllRepositories};
        projectsToDisplay.Sort((p, y) => String.Compare(p.Name, y.Name, StringComparison.CurrentCulture));
        projectsToDisplay.Insert(0, p1);

        this.Projects = new ListCollectionView(projectsToDisplay);
        // With the All filter, the previous selection is found again by Id in the new list. If no
        // match exists and no preferred project was found, the placeholder is selected.
        if((ReviewAssistantOptions.Instance.FilterOptions.ProjectFilter.FilterType == ProjectFilterType.All) && (prevProject != null)) {
          foreach(Project p in projectsToDisplay) {
            if(p.Id == prevProject.Id) {
              preferredProject = p;
              break;
            }
          }
        }

        this.Projects.MoveCurrentTo(preferredProject ?? p1);
      }

      // Raised last so that bindings see the finished list and the final value of
      // _getReportAllowed together.
      this.OnPropertyChanged("Projects");
      this.OnPropertyChanged("IsGettingReportAllowed");
      this.OnPropertyChanged("InfoMessage");
    }

    private void OnPropertyChanged(string propertyName) {
      if(PropertyChanged != null) {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }

    private void GetReportButton_Click(object sender, RoutedEventArgs e) {
      // The wait cursor is restored in finally, including when the handler catches an exception.
      Cursor oldCursor = Mouse.OverrideCursor;
      Mouse.OverrideCursor = Cursors.Wait;
      try {
        ReportType reportType = this.ReportTypes.CurrentItem.As<EnumDescription<ReportType>>().Value;
        Project selectedProject = this.Projects.CurrentItem.As<Project>();
        DateTime startDate = this.StartDateEdit.DateTime;
        DateTime endDate = this.EndDateEdit.DateTime;
        // The end date becomes an exclusive bound by moving it to the next midnight. Example: an
        // end date of January 31 is sent as February 1, so all of January 31 is included.
        DateTime endDateForApplier = endDate.AddDays(1); // The end date is not included in report
        bool isEmpty = false;

        ReportParameters reportParameters;
        // Code coverage needs revisions from version control first. A VCException is passed to the
        // failure handler, and a null or empty result marks the report empty, so Storage is not
        // queried and data stays null.
        if(reportType == ReportType.CodeCoverage) {
          CodeCoverageReportParameters ccReportParameters = new CodeCoverageReportParameters();
          reportParameters = ccReportParameters;

          Dictionary<Guid, List<RevisionData>> repositoriesAndRevisions = null;
          try {
            repositoriesAndRevisions = ReadRevisionsData(startDate, endDateForApplier, selectedProject);
          } catch(VCException exception) {
            GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(exception);
          }
          if((repositoriesAndRevisions == null) || (repositoriesAndRevisions.Count == 0)) {
            isEmpty = true;
          } else {
            ccReportParameters.RepositoriesAndRevisions = repositoriesAndRevisions;
          }
        } else {
          reportParameters = new ReportParameters();
        }

        reportParameters.EndDate = endDateForApplier;
        reportParameters.StartDate = startDate;
        reportParameters.ReportType = reportType;
        // The all-projects placeholder leaves ProjectId unset; the message below tests ProjectId
        // for null to choose its wording.
        if(selectedProject.Id != Guid.Empty) {
          //filter by selected project
          reportParameters.ProjectId = selectedProject.Id;
        }

        ReportData data = isEmpty ? null : Storage.Instance.GetReport(reportParameters);
        this._reportParameters = reportParameters;
        // The query has already run, so EndDate is moved back to the inclusive day for display and
        // printing. reportParameters and _reportParameters are the same object, so both see this
        // change.
        this._reportParameters.EndDate = this._reportParameters.EndDate.AddDays(-1);

        // An empty result shows the info label and removes any previous viewer.
        if(ReportsCore.IsEmpty(data)) {
          this.InfoLabel.Visibility = Visibility.Visible;
          this.DataViewer = null;
        } else {
          this.InfoLabel.Visibility = Visibility.Collapsed;
          // Code review details are shown as pages in the WinForms host; every other report type
          // goes to the grid.
          if(reportType == ReportType.CodeReviewDetails) {
            this.DataViewer = new PageDataViewer(this.WinFormsHost, this._reportParameters, data);
          } else {
            this.DataViewer = new GridDataViewer(this.CustomTableView, this._reportParameters, data);
          }
        }

        // This text is also used as the print preview window title in PrintButton_Click.
        this.MessageLabel.Content = String.Format(
          CultureInfo.CurrentCulture, "{0}, {1}. From {2} to {3}", this.ReportTypes.CurrentItem.ToString(),
          reportParameters.ProjectId == null ? "All projects" : "Project " + selectedProject.Name + " selected", this._reportParameters.StartDate.ToShortDateString(),
          this._reportParameters.EndDate.ToShortDateString());
      } catch(Exception exception) {
        GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(exception);
      } finally {
        Mouse.OverrideCursor = oldCursor;
      }
    }

    /// <summary>
    /// Reads the selected project, or every real project in the list when the placeholder is
    /// selected. It returns null if there are no projects, if a local working directory is missing,
    /// or if any repository fails to return revisions; in that last case everything read so far is
    /// discarded. The result is keyed by repository Id.
    /// </summary>
    private Dictionary<Guid, List<RevisionData>> ReadRevisionsData(DateTime startDate, DateTime endDate, Project selectedProject) {
      List<Project> projects = new List<Project>();
      if(selectedProject.Id != Guid.Empty) {
        projects = new List<Project> {selectedProject};
      } else {
        foreach(Project p in this.Projects.SourceCollection) {
          if(p.Id != Guid.Empty) {
            projects.Add(p);
          }
        }
      }
      if(projects.Count == 0) {
        return null;
      }
      Dictionary<Guid, List<RevisionData>> repositoriesAndRevisions = new Dictionary<Guid, List<RevisionData>>();

      //come up obsolete repositories
      if(!ValidateRepositoriesPath(projects)) {
        return null;
      }
      foreach(Project project in projects) {
        foreach(Repository repository in project.Repositories) {
          // Deleted repositories and repositories of unknown type are skipped without a message.
          if(repository.IsDeleted || repository.Info.Type == RepositoryType.Unknown) {
            continue;
          }
          // A connection is opened and disposed for each repository. A repository with no
          // revisions in the range still gets an empty list, so the caller's Count counts
          // repositories, not revisions.
          using(VCConnection connection = VCConnectionFactory.CreateConnection(repository)) {
            VCRevisionsFilter revisionsFilter = new VCRevisionsFilter(startDate, endDate);
            VCOperationResult<VCRevision[]> revisionsObjects = connection.GetRevisions(revisionsFilter);
            if((revisionsObjects.Value == null) || (revisionsObjects.ResultType != VCOperationResultType.Success)) {
              MessageWindow.Show(
                String.Format(CultureInfo.CurrentCulture, "Failed to read revisions of repository {0}.", repository.Description), MessageIconType.Error);
              return null;
            }
            List<RevisionData> revisionsList;
            // If the same repository Id appears under more than one project, its revisions are
            // added to the list that already exists for that Id.
            if(!repositoriesAndRevisions.TryGetValue(repository.Id, out revisionsList)) {
              revisionsList = new List<RevisionData>();
              repositoriesAndRevisions.Add(repository.Id, revisionsList);
            }
            foreach(VCRevision revision in revisionsObjects.Value) {
              RevisionData revisionData = new RevisionData {
                Id = revision.Id,
                DisplayId = revision.DisplayId,
                Author = revision.Author,
                Description = revision.Description,
                Date = revision.DateTime
              };
              revisionsList.Add(revisionData);
            }
          }
        }
      }
      return repositoriesAndRevisions;
    }

    private void PrintButton_Click(object sender, RoutedEventArgs e) {
      try {
        // The preview is owned by the main window and takes this control's theme, so it matches
        // the rest of the application.
        DocumentPreviewWindow window = new DocumentPreviewWindow {Owner = Application.Current.MainWindow};
        ThemeManager.SetTheme(window, ThemeManager.GetTheme(this));
        window.ShowTitle = true;
        window.Title = this.MessageLabel.Content.ToString();
        string captionFormat = UIResources.ReportsControlPrintedPageCaption;
        // The caption uses invariant culture and the stored parameters, whose end date is already
        // the inclusive day; the text "ReportTypeSuffix" is removed from the type description.
        string caption =
          String.Format(CultureInfo.InvariantCulture, captionFormat, EnumDescription.FromValue(this._reportParameters.ReportType).ToString().Replace("ReportTypeSuffix", string.Empty), this._reportParameters.StartDate, this._reportParameters.EndDate);
        this.DataViewer.Print(window, caption);
      } catch(Exception exception) {
        GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(exception);
      }
    }

    private void StartDateEditEditValueChanging(object sender, EditValueChangingEventArgs e) {
      // Changes made before the control is loaded, such as the defaults set in the constructor,
      // are not checked.
      if(!this.IsLoaded) {
        return;
      }
      DateTime selectedDate = (DateTime)e.NewValue;
      // A start after the current end pushes the end to the following day. Example: with an end of
      // the 10th, choosing the 12th sets the end to the 13th.
      if(selectedDate > this.EndDateEdit.DateTime) {
        this.EndDateEdit.DateTime = selectedDate.AddDays(1);
      }

      // A future start is cancelled. The value is then reset to yesterday through a
      // Render-priority dispatcher call instead of being assigned inside this changing handler.
      if(selectedDate > DateTime.Today) {
        e.IsCancel = true;
        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() => { this.StartDateEdit.DateTime = DateTime.Today.AddDays(-1); }));
      }
    }

    private void EndDateEditEditValueChanging(object sender, EditValueChangingEventArgs e) {
      if(!this.IsLoaded) {
        return;
      }
      DateTime selectedDate = (DateTime)e.NewValue;
      // An end before the current start pulls the start back to the previous day. Example: with a
      // start of the 10th, choosing the 8th sets the start to the 7th.
      if(selectedDate < this.StartDateEdit.DateTime) {
        this.StartDateEdit.DateTime = selectedDate.AddDays(-1);
      }
      // A future end is cancelled and reset to today through the same deferred dispatcher call.
      if(selectedDate > DateTime.Today) {
        e.IsCancel = true;
        this.Dispatcher.BeginInvoke(
          System.Windows.Threading.DispatcherPriority.Render, (Action)(() => { this.EndDateEdit.DateTime = DateTime.Today; }));
      }
    }

    /// <summary>
    /// Asks the current viewer to reset its layout; any exception goes to the shared failure
    /// handler.
    /// </summary>
    private void RestoreColumnsButton_Click(object sender, RoutedEventArgs e) {
      try {
        this.DataViewer.Reset();
      } catch(Exception ex) {
        GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex);
      }
    }

    private void MoreDecimalPlacesHyperLink_Click(object sender, RoutedEventArgs e) {
      // Opens the URI from the resources with the system's default handler.
      System.Diagnostics.Process.Start(UIResources.ForMoreDecimalPlacesHyperLinkUri);
    }

    private void EditFilterButton_Click(object sender, RoutedEventArgs e) {
      try {
        // The filter editing itself is left to the current viewer; errors go to the shared failure
        // handler.
        this.DataViewer.EditFilter();
      } catch(Exception ex) {
        GlobalServiceProvider.GetService<IOperationFailedProvider>().HandleException(ex);
      }
    }

    /// <summary>
    /// Handles the got focus event for the StartDateEdit.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The events arguments.</param>
    private void StartDateEditGotFocus(object sender, RoutedEventArgs e) {
      // Refreshes the upper limit to the current time each time the editor gets focus.
      SetDateMaxValues();
    }

    /// <summary>
    /// Handles the got focus event for the EndDateEdit.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="e">The events arguments.</param>
    private void EndDateEditGotFocus(object sender, RoutedEventArgs e) {
      SetDateMaxValues();
    }
  }
}
