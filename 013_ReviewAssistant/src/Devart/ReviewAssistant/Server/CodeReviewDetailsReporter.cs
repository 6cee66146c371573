namespace Devart.ReviewAssistant.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    using Devart.ReviewAssistant.Common;
    using Devart.ReviewAssistant.Contracts;
    using Devart.ReviewAssistant.Data;
    using Devart.ReviewAssistant.Models;
    using Devart.ReviewAssistant.Resources;
    using Reviewer = Devart.ReviewAssistant.Data.Reviewer;
    using ReviewAssignee = Devart.ReviewAssistant.Data.ReviewAssignee;
    using ReviewRepository = Devart.ReviewAssistant.Data.ReviewRepository;
    using RepositoryInfo = Devart.ReviewAssistant.Data.RepositoryInfo;
    using ReviewEdition = Devart.ReviewAssistant.Data.ReviewEdition;

    /// <summary>
    /// Формирование отчета с детальными результатами ревизий по выбранным обзорам
    /// </summary>
    internal sealed partial class CodeReviewDetailsReporter : Reporter
    {
        /// <summary>
        /// Инициализирует новый экземпляр <see cref="CodeReviewDetailsReporter"/>
        /// </summary>
        public CodeReviewDetailsReporter()
        {
        }

        protected override bool IsCacheable
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Предварительная обработка строки отчета по репонзитариям
        /// </summary>
        /// <param name="reportRow">Строка отчета по репозиториям</param>
        /// <param name="reviewRepository">Объект репозитория обзора</param>
        private void AppendRevisions(CodeReviewDetailsReportDataSet.RepositoriesRow reportRow, ReviewRepository reviewRepository)
        {
            foreach (ReviewEdition reviewEdition in reviewRepository.Editions)
            {
                if (!string.IsNullOrEmpty(reportRow.Revisions))
                {
                    reportRow.Revisions = reportRow.Revisions + Environment.NewLine;
                }
                reportRow.Revisions = reportRow.Revisions + this.GetRevisionsText(reviewEdition.RevisionsEx);
            }
        }

        /// <summary>
        /// Подготавливает строку с локальным/серверным путем к репозиторию
        /// </summary>
        /// <param name="reviewRepository">Объект репозитария обзора</param>
        /// <returns>Строка с путем до репозитария</returns>
        private string GetRepositoryPath(RepositoryInfo reviewRepository)
        {
            string host = reviewRepository.Host;
            string remoteDirectory = null;
            switch (reviewRepository.Type)
            {
                case RepositoryType.TFS:
                    remoteDirectory = reviewRepository.RemoteDirectory;
                    if (remoteDirectory != null)
                    {
                        remoteDirectory = remoteDirectory.TrimStart(new char[] { '$' });
                    }
                    break;

                case RepositoryType.None:
                    remoteDirectory = reviewRepository.RemoteDirectory;
                    break;

                case RepositoryType.SVN:
                    break;

                default:
                    return string.Empty;
            }
            host = host ?? string.Empty;
            remoteDirectory = remoteDirectory ?? string.Empty;
            return (host.TrimEnd(new char[] { '/' }) + '/' + remoteDirectory.TrimStart(new char[] { '/' }));
        }

        /// <summary>
        /// Подготавливает строку с локальным путем в репозитории
        /// </summary>
        /// <param name="item">Элемент обзора</param>
        /// <param name="repositoryPath">Путь к репозиторию</param>
        /// <returns>Строка с папкой элемента в репозитории</returns>
        private string GetFolderLabel(string item, string repositoryPath)
        {
            string path = Path.GetDirectoryName(item);
            return string.Format(Resource.InFolderFormat, repositoryPath, path);
        }

        /// <summary>
        /// Возвращает номера строк фрагмента кода в файле
        /// </summary>
        /// <param name="snapCode">Фрагмент кода</param>
        /// <returns>Номер строки или диапазон строк</returns>
        private string GetLinesLabel(string snapCode)
        {
            CodeSnap codeSnap = new CodeSnap(snapCode);
            if (codeSnap.AbsoluteStartLine == codeSnap.AbsoluteEndLine)
            {
                return (codeSnap.AbsoluteStartLine + 1).ToString();
            }
            return string.Format(Resource.LinesLabelFormat, codeSnap.AbsoluteStartLine + 1, codeSnap.AbsoluteEndLine + 1);
        }

        /// <summary>
        /// Получает список ревизий из строкового представления набора ревизий
        /// </summary>
        /// <param name="stm">Набор ревизий</param>
        /// <returns>Список ревизий</returns>
        private string GetRevisionsText(string stm)
        {
            string[] array = Array.ConvertAll<string, string>(new RevisionSet(stm).RevisionIds, rev => RevisionDisplayHelper.GetRevisionStr(rev, false, true));
            return string.Join(Environment.NewLine, array);
        }

        /// <summary>
        /// Перечень участников
        /// </summary>
        /// <param name="reviewers">Список участников</param>
        /// <returns>Одной строкой разделенные перечнем</returns>
        private string GetReviewersText(IEnumerable<Reviewer> reviewers)
        {
            if (reviewers == null)
            {
                return string.Empty;
            }
            List<string> list = reviewers.ToList().ConvertAll<string>(reviewer => string.Format(Resource.AssigneeColumnFormat, reviewer.User.FullName, EnumDescription.FromValue<ReviewerStatus>(reviewer.Status).Description));
            return string.Join(Environment.NewLine, list);
        }

        /// <summary>
        /// Перечень ассистентов
        /// </summary>
        /// <param name="assignees">Список ассистентов</param>
        /// <returns>Одной строкой разделенные перечнем</returns>
        private string GetAssigneesText(IEnumerable<ReviewAssignee> assignees)
        {
            if (assignees == null)
            {
                return string.Empty;
            }
            List<string> list = assignees.ToList().ConvertAll<string>(assignee => assignee.User.FullName);
            return string.Join(Environment.NewLine, list);
        }
    }
}
