/*
 * Builds a revision report table from the repositories and revisions held in the report
 * parameters: one row per revision, with status, author, date, comment and linked reviews. A first
 * pass loads each selected project with its repositories and caches them in the dictionaries. It
 * also decides whether the table needs Project and Repository columns. A second pass runs per
 * repository. It fetches revision details and fills the rows, reading names back from those
 * caches. The cache fields therefore only hold data once BuildReportData has run its first loop.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using Devart.ReviewAssistant.Common.Localization;
using Devart.ReviewAssistant.Contracts;
using Devart.ReviewAssistant.Data;
using System.Linq;
using Devart.ReviewAssistant.Models;

sealed partial class ReviewReportProvider : ReportGenerator
{
    /// <summary>
    /// Project cache keyed by the id passed to GetProjectModel. A null value records that no
    /// project was found, so the query is not repeated.
    /// </summary>
    private Dictionary<Guid, ProjectInfo2> _projects = new Dictionary<Guid, ProjectInfo2>();
    /// <summary>
    /// Repository cache keyed by repository id. Each entry holds the description and the id of the
    /// project it was first found under.
    /// </summary>
    private Dictionary<Guid, RepositoryEntry> _repositories = new Dictionary<Guid, RepositoryEntry>();
    /// <summary>
    /// Review details keyed by review id. GetReviews resolves a revision's related review ids
    /// against it.
    /// </summary>
    private Dictionary<Guid, ReviewDetails> _reviews = new Dictionary<Guid, ReviewDetails>();


    public ReviewReportProvider()
        : base()
    {
    }

    /// <summary>
    /// Returns null unless the parameters are CodeCoverageReportParameters, and BuildReportData
    /// then returns null instead of a report.
    /// </summary>
    public Dictionary<Guid, List<RevisionData>> GetRevisionsByRepository()
    {
        CodeCoverageReportParameters model = GetParameters() as CodeCoverageReportParameters;
        if (model != null)
        {
            return model.RepositoriesAndRevisions;
        }
        return null;
    }

    protected override ReportData BuildReportData()
    {
        // A Project column is shown only when more than one project is selected.
        bool isNesetedReport = ProjectIds.Count > 1;
        bool isNesetedProject = false;

        var repositoriesAndRevisions = GetRevisionsByRepository();
        if (repositoriesAndRevisions == null)
            return null;
        ProjectInfo2 projectModel;
        int count;
        // The Repository column is shown only when at least one project owns more than one of the
        // reported repositories. For example, two projects with one reported repository each get a
        // Project column but no Repository column.
        foreach (var repositoryId in ProjectIds)
        {
            projectModel = GetProjectModel(repositoryId);
            count = GetRepositoriesCount(projectModel, repositoriesAndRevisions.Keys, repositoryId);
            if (!isNesetedProject && count > 1)
                isNesetedProject = true; 
        }
                    
        List<ReportColumn> columns = new List<ReportColumn>();
        columns.Add(new ReportColumn(Resources.ReportColumnRevision, ReportColumnType.Integer));
        columns.Add(new ReportColumn(Resources.ReportColumnStatus, ReportColumnType.Status));
        columns.Add(new ReportColumn(Resources.ReportColumnAuthor, ReportColumnType.String));
        columns.Add(new ReportColumn(Resources.ReportColumnDate, ReportColumnType.DateTime, ReportColumnOptions.Date));
        columns.Add(new ReportColumn(Resources.ReportColumnComment, ReportColumnType.String));
        columns.Add(new ReportColumn(Resources.ReportColumnReview, ReportColumnType.Review));

        // Inserting Repository at index 0 and then Project at index 0 gives the order Project,
        // Repository, Revision, and so on. The row values below are inserted the same way so they
        // line up.
        if (isNesetedProject)
            columns.Insert(
                0,
                new ReportColumn(Resources.ReportColumnRepository, ReportColumnType.String, ReportColumnOptions.Minimized));

        if (isNesetedReport)
            columns.Insert(
                0,
                new ReportColumn(Resources.ReportColumnProject, ReportColumnType.String, ReportColumnOptions.Minimized));


        List<ReportRow> rows = new List<ReportRow>();
        string[] revisionsId;
        DateTime? startDate;
        Dictionary<string, RevisionInfo> dictRevision;
        List<ReportValue> reportValues;
        ReportRow row;
        RevisionInfo revisionModel;           
        // Each dictionary entry is one repository id and the revisions to report for it. Rows come
        // out grouped by repository, in dictionary order.
        foreach (var repositoryAndRevision in repositoriesAndRevisions)
        {
            if (!_repositories.ContainsKey(repositoryAndRevision.Key))
                continue;
            // get array of revision ids
            revisionsId = Array.ConvertAll<RevisionData, string>(repositoryAndRevision.Value.ToArray(), (revision) => revision.Id);

            // get first revision date
            startDate = null;
            // Finds the earliest date among the listed revisions to pass as the start date. For
            // dates Mar 5, Jan 2 and Feb 9, startDate ends as Jan 2. With no revisions it stays
            // null.
            foreach (var revision in repositoryAndRevision.Value)
            {
                if (!startDate.HasValue || (revision.Date < startDate.Value))
                {
                    startDate = revision.Date;
                }
            }

            dictRevision = ReviewHelpers.GetRevisions(repositoryAndRevision.Key, revisionsId, startDate, GetContext());
            // Runs before any row of this repository calls GetReviews, which reads only from
            // _reviews.
            UpdateReviews(dictRevision.Values);

            
            foreach (var revision in repositoryAndRevision.Value)
            {
                // A listed revision that GetRevisions did not return produces no row at all.
                if (dictRevision.TryGetValue(revision.Id, out revisionModel))
                {
                    reportValues = new List<ReportValue>();
                    reportValues.Add(new ReportStringValue(revision.DisplayId));
                    reportValues.Add(new ReportRevisionStatusValue(revisionModel.Status));
                    reportValues.Add(new ReportStringValue(revision.Author));
                    reportValues.Add(new ReportDateTimeValue(revision.Date));
                    reportValues.Add(new ReportStringValue(revision.Description));
                    reportValues.Add(new ReportReviewValue(GetReviews(revisionModel.RelatedReviews)));

                    // Repository is inserted before Project, so both end up in front in the same
                    // order as the columns.
                    if (isNesetedProject)
                        reportValues.Insert(0, new ReportStringValue(GetRepositoryName(repositoryAndRevision.Key)));
                    // The project id comes from the entry cached by GetRepositoriesCount, which
                    // stores the project that listed this repository.
                    if (isNesetedReport)
                        reportValues.Insert(0, new ReportStringValue(GetProjectName(_repositories[repositoryAndRevision.Key].GetProjectId())));
                    
                    row = new ReportRow();
                    row.Values = reportValues.ToArray();
                    rows.Add(row);
                }
            }
        }
        return new ReportData(columns.ToArray(), rows.ToArray());
    }

    private string GetRepositoryName(Guid repositoryId)
    {
        RepositoryEntry curRepository;
        // Falls back to an empty string when the repository was never cached.
        if (_repositories.TryGetValue(repositoryId, out curRepository))
        {
            return curRepository.GetDescription();
        }
        return String.Empty;
    }

    private string GetProjectName(Guid projectId)
    {
        ProjectInfo2 curProject;
        // Falls back to an empty string when the project is absent or was cached as null.
        if (_projects.TryGetValue(projectId, out curProject))
        {
            return curProject.GetName();
        }
        return String.Empty;
    }
   
    /// <summary>
    /// Keeps the input order and silently drops ids missing from _reviews. A null or empty list
    /// yields an empty list.
    /// </summary>
    private List<ReviewDetails> GetReviews(List<Guid> reviewIds)
    {
        if ((reviewIds == null) || (reviewIds.Count == 0))
            return new List<ReviewDetails>();
        List<ReviewDetails> result = new List<ReviewDetails>(reviewIds.Count);
        ReviewDetails curReviewDetails;
        foreach (var Id in reviewIds)
        {
            if (_reviews.TryGetValue(Id, out curReviewDetails))
            {
                result.Add(curReviewDetails);
            }
        }
        return result;
    }

    /// <summary>
    /// Counts the project's repositories that appear among the report keys and caches an entry for
    /// each one. For a project with repositories A, B and C and keys A and C, the result is 2. A
    /// repository already cached keeps its first project id.
    /// </summary>
    private int GetRepositoriesCount(ProjectInfo2 projectModel, Dictionary<Guid, List<RevisionData>>.KeyCollection repositories, Guid repositoryId)
    {
        int result = 0;
        // A project that was not found counts as zero repositories.
        if (projectModel == null)
            return result;
        RepositoryEntry repositoryModel;
        foreach (var repository in projectModel.GetRepositories())
        {
            if (repositories.Contains(repository.Id))
            {
                result++;
                if (!_repositories.TryGetValue(repository.Id, out repositoryModel))
                {
                    repositoryModel = new RepositoryEntry(repository.Description, repositoryId);
                    _repositories.Add(repository.Id, repositoryModel);
                }
            }
        }
        return result; 
    }

    /// <summary>
    /// The parameter is used as a project id. The query eagerly includes Repositories so
    /// ProjectInfo2 can copy them into a list.
    /// </summary>
    private ProjectInfo2 GetProjectModel(Guid repositoryId)
    {
        ProjectInfo2 curProject;
        if (!_projects.TryGetValue(repositoryId, out curProject))
        {
            var query = GetContext().Projects.Include(project => project.Repositories).Where(project => project.Id == repositoryId);
            if (query.Count() > 0)
            {
                Project obtainedProject = query.First();
                curProject = new ProjectInfo2(obtainedProject.Name, obtainedProject.Repositories.ToList());
            }
            else
            {
                curProject = null;
            }
            // Stores null as well, so the lookup for a missing id happens only once per provider.
            _projects[repositoryId] = curProject;
        }
        return curProject; 
    }

    /// <summary>
    /// Read-only pair of a repository description and its owning project id, fixed by the
    /// constructor.
    /// </summary>
    class RepositoryEntry
    {
        private string _description;

        private Guid _projectId;

        public RepositoryEntry(string description, Guid projectId)
        {
            SetDescription(description);
            SetProjectId(projectId);
        }

        public string GetDescription()
        {
            return _description;
        }

        private void SetDescription(string value)
        {
            _description = value;
        }

        public Guid GetProjectId()
        {
            return _projectId;
        }

        private void SetProjectId(Guid value)
        {
            _projectId = value;
        }
    }

    /// <summary>
    /// Project name plus the repository list exactly as given. The list reference is stored, not
    /// copied.
    /// </summary>
    class ProjectInfo2
    {
        private List<Repository> _repositories;

        private string _name;

        public ProjectInfo2(string name, List<Repository> repositories)
        {
            SetName(name);
            SetRepositories(repositories);
        }

        public List<Repository> GetRepositories()
        {
           return _repositories;
        }

        private void SetRepositories(List<Repository> value)
        {
            _repositories = value;
        }

        public string GetName()
        {
            return _name;
        }

        private void SetName(string value)
        {
            _name = value;
        }
    }
}
