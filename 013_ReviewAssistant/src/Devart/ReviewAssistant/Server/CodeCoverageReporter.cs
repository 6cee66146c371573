/*
 * Builds a report listing the revisions of the repositories selected in
 * CodeCoverageReportParameters, together with each revision's status and related reviews.
 * GetReportData first loads each project in ProjectIds with its repositories and records the
 * selected ones in the repositories dictionary. It then fetches revision info for each registered
 * repository and turns each revision that has info into a row. Projects, repositories and review
 * details are cached in three dictionaries that last as long as the reporter instance. Project and
 * repository columns are added only when more than one project is chosen or a project has more
 * than one selected repository, and rows get matching leading values.
 */
namespace Devart.ReviewAssistant.Server
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    using Devart.ReviewAssistant.Contracts;
    using Devart.ReviewAssistant.Data;
    using Devart.ReviewAssistant.Resources;

    /// <summary>
    /// Формирование отчета по аудиту ревизий кода
    /// </summary>
    internal sealed partial class CodeCoverageReporter : Reporter
    {
        /// <summary>
        /// Project cache keyed by project id; it can also hold null for a project id that was not
        /// found.
        /// </summary>
        private Dictionary<Guid, ProjectWrapper> projects = new Dictionary<Guid, ProjectWrapper>();
        /// <summary>
        /// Selected repositories keyed by repository id; only these produce rows.
        /// </summary>
        private Dictionary<Guid, RepositoryWrapper> repositories = new Dictionary<Guid, RepositoryWrapper>();
        /// <summary>
        /// Review details keyed by review id; GetReviewDetails returns only entries present here.
        /// </summary>
        private Dictionary<Guid, ReviewDetails> reviewDetails = new Dictionary<Guid, ReviewDetails>();

        /// <summary>
        /// Инициализирует новыый экземпляр класса
        /// <see cref="CodeCoverageReporter"/>.
        /// </summary>
        public CodeCoverageReporter()
        {
        }

        /// <summary>
        /// Определяет свойство "Выбранные репозитории"
        /// </summary>
        /// <returns>Выбранные репозитории</returns>
        public Dictionary<Guid, List<RevisionData>> GetRepositoriesAndRevisions()
        {
            // The as-cast gives null for parameters of any other type, and GetReportData then
            // returns null instead of a report.
            CodeCoverageReportParameters parameters = this.GetParameters() as CodeCoverageReportParameters;
            if (parameters != null)
            {
                return parameters.RepositoriesAndRevisions;
            }
            return null;
        }

        /// <summary>
        /// Формирует отчет
        /// </summary>
        /// <returns>Структура отчета</returns>
        protected override ReportData GetReportData()
        {
            bool needReviewColumn;
            Dictionary<Guid, List<RevisionData>> dictionary = this.GetRepositoriesAndRevisions();
            if (dictionary == null)
            {
                return null;
            }
            // Despite its name, this flag adds the project column, and it is set when more than
            // one project is requested.
            bool needRepositoryColumn = this.ProjectIds.Count > 1;
            needReviewColumn = false;
            foreach (Guid guid in this.ProjectIds)
            {
                ProjectWrapper project = this.GetProject(guid);
                int num = this.RegisterRepositories(project, dictionary.Keys, guid);
                // Becomes true once any project has more than one selected repository, and it then
                // adds the repository column.
                if (!needReviewColumn && (num > 1))
                {
                    needReviewColumn = true;
                }
            }
            List<ReportColumn> list = new List<ReportColumn>(0x10) {
                new ReportColumn(Resource.Revision, ReportColumnType.RevisionId),
                new ReportColumn(Resource.Status, ReportColumnType.RevisionStatus),
                new ReportColumn(Resource.Author, ReportColumnType.String),
                new ReportColumn(Resource.Date, ReportColumnType.DateTime, ReportColumnOptions.GroupColumn),
                new ReportColumn(Resource.Description, ReportColumnType.String),
                new ReportColumn(Resource.RelatedReviews, ReportColumnType.ReviewLink)
            };
            // Both inserts go to index 0, so the repository column is added first and the project
            // column then goes in front of it, giving Project, Repository, Revision, and so on.
            if (needReviewColumn)
            {
                list.Insert(0, new ReportColumn(Resource.Repository, ReportColumnType.String, ReportColumnOptions.GroupColumn));
            }
            if (needRepositoryColumn)
            {
                list.Insert(0, new ReportColumn(Resources.Project, ReportColumnType.String, ReportColumnOptions.GroupColumn));
            }
            // Rows are only added for revisions found in the repository info, so this list may end
            // up empty.
            List<ReportRow> rows = new List<ReportRow>(0x3e8);
            foreach (KeyValuePair<Guid, List<RevisionData>> pair in dictionary)
            {
                // Repositories with no entry here were not found in any requested project, so they
                // are skipped; this also keeps the repositories indexer below from failing.
                if (!this.repositories.ContainsKey(pair.Key))
                {
                    continue;
                }
                // Tracks the earliest revision date while ids are collected, e.g. revisions dated
                // on days 5, 2 and 9 leave minDate at day 2; an empty list leaves it null.
                DateTime? minDate = null;
                string[] revisionIds = Array.ConvertAll<RevisionData, string>(pair.Value.ToArray(), revision =>
                {
                    if (!minDate.HasValue || (revision.Date < minDate.Value))
                    {
                        minDate = revision.Date;
                    }
                    return revision.Id;
                });
                Dictionary<string, RevisionInfo> dataDict = ServiceUtils.GetRevisionsInfo(pair.Key, revisionIds, minDate, this.GetContext());
                this.LoadReviewDetails(dataDict.Values);
                foreach (RevisionData revisionData in pair.Value)
                {
                    RevisionInfo info;
                    // A revision with no returned info produces no row.
                    if (dataDict.TryGetValue(revisionData.Id, out info))
                    {
                        ReportRow item = new ReportRow();
                        List<ReportValue> reportValuesList = new List<ReportValue> {
                            new ReportStringValue(revisionData.DisplayId),
                            new ReportRevisionStatusValue(info.Status),
                            new ReportStringValue(revisionData.Author),
                            new ReportDateTimeValue(revisionData.Date),
                            new ReportStringValue(revisionData.Description),
                            new ReportReviewValue(this.GetReviewDetails(info.RelatedReviews))
                        };
                        // Leading values are inserted in the same order as the leading columns, so
                        // each value lines up with its header.
                        if (needReviewColumn)
                        {
                            reportValuesList.Insert(0, new ReportStringValue(this.GetRepositoryName(pair.Key)));
                        }
                        if (needRepositoryColumn)
                        {
                            // Rows use the project id stored at registration, which belongs to the
                            // first requested project that listed this repository.
                            reportValuesList.Insert(0, new ReportStringValue(this.GetProjectName(this.repositories[pair.Key].GetProjectId())));
                        }
                        item.Values = reportValuesList.ToArray();
                        rows.Add(item);
                    }
                }
            }
            return new ReportData(list.ToArray(), rows.ToArray());
        }

        /// <summary>
        /// Возвращает описание репозитория
        /// </summary>
        /// <param name="repositoryId">Идентификатор репозитория</param>
        /// <returns>Описание репозитория или пустая строка</returns>
        private string GetRepositoryName(Guid repositoryId)
        {
            // Returns an empty string for a repository id that was never registered.
            RepositoryWrapper info;
            if (this.repositories.TryGetValue(repositoryId, out info))
            {
                return info.GetDescription();
            }
            return string.Empty;
        }

        /// <summary>
        /// Возвращает имя проекта
        /// </summary>
        /// <param name="projectId">Идентификатор проекта</param>
        /// <returns>Если имя не определено, то Пустая строка</returns>
        private string GetProjectName(Guid projectId)
        {
            ProjectWrapper project;
            if (this.projects.TryGetValue(projectId, out project))
            {
                return project.GetName();
            }
            return string.Empty;
        }

        /// <summary>
        /// Дополняет список ревью деталями
        /// </summary>
        /// <param name="reviewIds">Id ревью</param>
        /// <returns>Итоговый список ревью</returns>
        private List<ReviewDetails> GetReviewDetails(List<Guid> reviewIds)
        {
            // A null or empty id list gives a new empty list, never null.
            if ((reviewIds == null) || (reviewIds.Count == 0))
            {
                return new List<ReviewDetails>();
            }
            List<ReviewDetails> list = new List<ReviewDetails>(reviewIds.Count);
            // Ids missing from the cache are skipped, so the result can be shorter than reviewIds
            // while keeping their order.
            foreach (Guid guid in reviewIds)
            {
                ReviewDetails item;
                if (this.reviewDetails.TryGetValue(guid, out item))
                {
                    list.Add(item);
                }
            }
            return list;
        }

        /// <summary>
        /// Запоминает репозитории проекта, выбранные для отчета, и считает их
        /// </summary>
        /// <param name="project">Текущий проект</param>
        /// <param name="revisionPairs">Идентификаторы выбранных репозиториев</param>
        /// <param name="projectId">Идентификатор проекта</param>
        /// <returns>Число выбранных репозиториев проекта</returns>
        private int RegisterRepositories(ProjectWrapper project, ICollection<Guid> revisionPairs, Guid projectId)
        {
            // A null project, meaning one not found in the database, counts as having no selected
            // repositories.
            int num = 0;
            if (project == null)
            {
                return num;
            }
            foreach (Repository repository in project.GetRepositories())
            {
                if (System.Linq.Enumerable.Contains<Guid>(revisionPairs, repository.Id))
                {
                    num++;
                    RepositoryWrapper wrapper;
                    // A repository already registered by an earlier project keeps its first
                    // project id, but it is still counted for this project.
                    if (!this.repositories.TryGetValue(repository.Id, out wrapper))
                    {
                        wrapper = new RepositoryWrapper(repository.Description, projectId);
                        this.repositories.Add(repository.Id, wrapper);
                    }
                }
            }
            return num;
        }

        /// <summary>
        /// Формирует проект для работы анализа
        /// </summary>
        /// <param name="projectId">Идентификатор проекта</param>
        /// <returns>Если проект не найден, то <c>null</c></returns>
        private ProjectWrapper GetProject(Guid projectId)
        {
            // A found project and a missing one (null) are both cached, so each project id is
            // looked up in the database at most once per reporter.
            ProjectWrapper project;
            if (!this.projects.TryGetValue(projectId, out project))
            {
                DbSet<Project> projectSet = this.GetContext().Projects;
                // Include loads the repositories together with the project; Count and First then
                // run as two separate queries.
                IQueryable<Project> queryable = projectSet.Include(p => p.Repositories).Where(p => p.Id == projectId);
                if (queryable.Count() > 0)
                {
                    Project entity = queryable.First();
                    project = new ProjectWrapper(entity.Name, entity.Repositories.ToList());
                }
                else
                {
                    project = null;
                }
                this.projects[projectId] = project;
            }
            return project;
        }

        /// <summary>
        /// Класс - проект
        /// </summary>
        private sealed class ProjectWrapper
        {
            /// <summary>
            /// The list passed in is stored by reference, so GetRepositories returns that same
            /// list.
            /// </summary>
            private List<Repository> repositories;
            private string name;

            /// <summary>
            /// Инициализирует новый экземпляр класса <see cref="ProjectWrapper"/>.
            /// </summary>
            public ProjectWrapper(string name, List<Repository> repositories)
            {
                this.SetName(name);
                this.SetRepositories(repositories);
            }

            public List<Repository> GetRepositories()
            {
                return this.repositories;
            }

            private void SetRepositories(List<Repository> value)
            {
                this.repositories = value;
            }

            public string GetName()
            {
                return this.name;
            }

            private void SetName(string value)
            {
                this.name = value;
            }
        }

        /// <summary>
        /// Вспомогательный класс - репозиторий
        /// </summary>
        private sealed class RepositoryWrapper
        {
            private string description;
            private Guid projectId;

            /// <summary>
            /// Инициализирует новый экземпляр класса <see cref="RepositoryWrapper"/>.
            /// </summary>
            /// <param name="description">Описание репозитория</param>
            /// <param name="id">Id проекта</param>
            public RepositoryWrapper(string description, Guid id)
            {
                this.SetDescription(description);
                this.SetProjectId(id);
            }

            public string GetDescription()
            {
                return this.description;
            }

            private void SetDescription(string value)
            {
                this.description = value;
            }

            public Guid GetProjectId()
            {
                return this.projectId;
            }

            private void SetProjectId(Guid value)
            {
                this.projectId = value;
            }
        }
    }
}
