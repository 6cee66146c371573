using System;
using System.Data;

namespace Devart.ReviewAssistant.Contracts
{
    /// <summary>
    /// The typed data set of the Code Review Details report. The server (CodeReviewDetailsReporter) fills it and
    /// sends it as <c>new ReportData(dataSet.GetXml())</c>; the client (PageDataViewer) reads it back with ReadXml
    /// and gives it to CodeReviewDetailsReport. Its .xsd is not in the repository: the tables and columns are the ones
    /// the report binds ("Reviews.*", "Reviews.Revisions.*", "Reviews.Comments.*") and the server writes
    /// (RepositoriesRow.Revisions). Child rows point at their review by ReviewId; the relations are named after
    /// the child tables, as the report's data members name them.
    /// </summary>
    public class CodeReviewDetailsReportDataSet : DataSet
    {
        private ReviewsDataTable tableReviews;
        private RevisionsDataTable tableRevisions;
        private CommentsDataTable tableComments;
        private RepositoriesDataTable tableRepositories;

        public CodeReviewDetailsReportDataSet()
        {
            DataSetName = "CodeReviewDetailsReportDataSet";
            tableReviews = new ReviewsDataTable();
            tableRevisions = new RevisionsDataTable();
            tableComments = new CommentsDataTable();
            tableRepositories = new RepositoriesDataTable();
            Tables.Add(tableReviews);
            Tables.Add(tableRevisions);
            Tables.Add(tableComments);
            Tables.Add(tableRepositories);
            Relations.Add(new DataRelation("Revisions", tableReviews.ReviewIdColumn, tableRevisions.ReviewIdColumn, false));
            Relations.Add(new DataRelation("Comments", tableReviews.ReviewIdColumn, tableComments.ReviewIdColumn, false));
            Relations.Add(new DataRelation("Repositories", tableReviews.ReviewIdColumn, tableRepositories.ReviewIdColumn, false));
        }

        public ReviewsDataTable Reviews
        {
            get { return tableReviews; }
        }

        public RevisionsDataTable Revisions
        {
            get { return tableRevisions; }
        }

        public CommentsDataTable Comments
        {
            get { return tableComments; }
        }

        public RepositoriesDataTable Repositories
        {
            get { return tableRepositories; }
        }

        private static string GetString(DataRow row, DataColumn column)
        {
            return row.IsNull(column) ? null : (string)row[column];
        }

        private static void SetString(DataRow row, DataColumn column, string value)
        {
            row[column] = (object)value ?? DBNull.Value;
        }

        /// <summary>
        /// One row per review: its identity, title, people, dates, status and project.
        /// </summary>
        public class ReviewsDataTable : DataTable
        {
            public ReviewsDataTable()
                : base("Reviews")
            {
                IdColumn = Columns.Add("Id", typeof(int));
                IdColumn.AutoIncrement = true;
                IdColumn.AutoIncrementSeed = 1;
                ReviewIdColumn = Columns.Add("ReviewId", typeof(Guid));
                NumericIdColumn = Columns.Add("NumericId", typeof(int));
                TitleColumn = Columns.Add("Title", typeof(string));
                AuthorColumn = Columns.Add("Author", typeof(string));
                ReviewersColumn = Columns.Add("Reviewers", typeof(string));
                FileNameColumn = Columns.Add("FileName", typeof(string));
                CreatedDateColumn = Columns.Add("CreatedDate", typeof(DateTime));
                ClosedDateColumn = Columns.Add("ClosedDate", typeof(DateTime));
                StatusColumn = Columns.Add("Status", typeof(string));
                ProjectNameColumn = Columns.Add("ProjectName", typeof(string));
            }

            public DataColumn IdColumn { get; private set; }
            public DataColumn ReviewIdColumn { get; private set; }
            public DataColumn NumericIdColumn { get; private set; }
            public DataColumn TitleColumn { get; private set; }
            public DataColumn AuthorColumn { get; private set; }
            public DataColumn ReviewersColumn { get; private set; }
            public DataColumn FileNameColumn { get; private set; }
            public DataColumn CreatedDateColumn { get; private set; }
            public DataColumn ClosedDateColumn { get; private set; }
            public DataColumn StatusColumn { get; private set; }
            public DataColumn ProjectNameColumn { get; private set; }

            public ReviewsRow NewReviewsRow()
            {
                return (ReviewsRow)NewRow();
            }

            public void AddReviewsRow(ReviewsRow row)
            {
                Rows.Add(row);
            }

            protected override DataTable CreateInstance()
            {
                return new ReviewsDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(ReviewsRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ReviewsRow(builder);
            }
        }

        public class ReviewsRow : DataRow
        {
            private readonly ReviewsDataTable table;

            internal ReviewsRow(DataRowBuilder builder)
                : base(builder)
            {
                table = (ReviewsDataTable)Table;
            }

            public int Id
            {
                get { return (int)this[table.IdColumn]; }
                set { this[table.IdColumn] = value; }
            }

            public Guid ReviewId
            {
                get { return (Guid)this[table.ReviewIdColumn]; }
                set { this[table.ReviewIdColumn] = value; }
            }

            public int NumericId
            {
                get { return (int)this[table.NumericIdColumn]; }
                set { this[table.NumericIdColumn] = value; }
            }

            public string Title
            {
                get { return GetString(this, table.TitleColumn); }
                set { SetString(this, table.TitleColumn, value); }
            }

            public string Author
            {
                get { return GetString(this, table.AuthorColumn); }
                set { SetString(this, table.AuthorColumn, value); }
            }

            public string Reviewers
            {
                get { return GetString(this, table.ReviewersColumn); }
                set { SetString(this, table.ReviewersColumn, value); }
            }

            public string FileName
            {
                get { return GetString(this, table.FileNameColumn); }
                set { SetString(this, table.FileNameColumn, value); }
            }

            public DateTime CreatedDate
            {
                get { return (DateTime)this[table.CreatedDateColumn]; }
                set { this[table.CreatedDateColumn] = value; }
            }

            public DateTime ClosedDate
            {
                get { return (DateTime)this[table.ClosedDateColumn]; }
                set { this[table.ClosedDateColumn] = value; }
            }

            public bool IsClosedDateNull()
            {
                return IsNull(table.ClosedDateColumn);
            }

            public void SetClosedDateNull()
            {
                this[table.ClosedDateColumn] = DBNull.Value;
            }

            public string Status
            {
                get { return GetString(this, table.StatusColumn); }
                set { SetString(this, table.StatusColumn, value); }
            }

            public string ProjectName
            {
                get { return GetString(this, table.ProjectNameColumn); }
                set { SetString(this, table.ProjectNameColumn, value); }
            }
        }

        /// <summary>
        /// The revisions of a review (relation "Revisions").
        /// </summary>
        public class RevisionsDataTable : DataTable
        {
            public RevisionsDataTable()
                : base("Revisions")
            {
                ReviewIdColumn = Columns.Add("ReviewId", typeof(Guid));
                RevisionColumn = Columns.Add("Revision", typeof(string));
                AuthorColumn = Columns.Add("Author", typeof(string));
                CommentColumn = Columns.Add("Comment", typeof(string));
            }

            public DataColumn ReviewIdColumn { get; private set; }
            public DataColumn RevisionColumn { get; private set; }
            public DataColumn AuthorColumn { get; private set; }
            public DataColumn CommentColumn { get; private set; }

            public RevisionsRow NewRevisionsRow()
            {
                return (RevisionsRow)NewRow();
            }

            public void AddRevisionsRow(RevisionsRow row)
            {
                Rows.Add(row);
            }

            protected override DataTable CreateInstance()
            {
                return new RevisionsDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(RevisionsRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new RevisionsRow(builder);
            }
        }

        public class RevisionsRow : DataRow
        {
            private readonly RevisionsDataTable table;

            internal RevisionsRow(DataRowBuilder builder)
                : base(builder)
            {
                table = (RevisionsDataTable)Table;
            }

            public Guid ReviewId
            {
                get { return (Guid)this[table.ReviewIdColumn]; }
                set { this[table.ReviewIdColumn] = value; }
            }

            public string Revision
            {
                get { return GetString(this, table.RevisionColumn); }
                set { SetString(this, table.RevisionColumn, value); }
            }

            public string Author
            {
                get { return GetString(this, table.AuthorColumn); }
                set { SetString(this, table.AuthorColumn, value); }
            }

            public string Comment
            {
                get { return GetString(this, table.CommentColumn); }
                set { SetString(this, table.CommentColumn, value); }
            }
        }

        /// <summary>
        /// The comments of a review (relation "Comments"), grouped by folder and file in the report.
        /// CommentType and CommentStatus hold the enum values as int; HasSuggestedSolution is 0 or 1.
        /// </summary>
        public class CommentsDataTable : DataTable
        {
            public CommentsDataTable()
                : base("Comments")
            {
                IdColumn = Columns.Add("Id", typeof(int));
                IdColumn.AutoIncrement = true;
                IdColumn.AutoIncrementSeed = 1;
                ReviewIdColumn = Columns.Add("ReviewId", typeof(Guid));
                AuthorColumn = Columns.Add("Author", typeof(string));
                TextColumn = Columns.Add("Text", typeof(string));
                CommentTypeColumn = Columns.Add("CommentType", typeof(int));
                CommentStatusColumn = Columns.Add("CommentStatus", typeof(int));
                HasSuggestedSolutionColumn = Columns.Add("HasSuggestedSolution", typeof(int));
                SuggestedSolutionColumn = Columns.Add("SuggestedSolution", typeof(string));
                FolderColumn = Columns.Add("Folder", typeof(string));
                FileNameColumn = Columns.Add("FileName", typeof(string));
                // The lines of the file the comment is on ("11" or "11-14", 1-based); the server fills it.
                LinesColumn = Columns.Add("Lines", typeof(string));
            }

            public DataColumn IdColumn { get; private set; }
            public DataColumn ReviewIdColumn { get; private set; }
            public DataColumn AuthorColumn { get; private set; }
            public DataColumn TextColumn { get; private set; }
            public DataColumn CommentTypeColumn { get; private set; }
            public DataColumn CommentStatusColumn { get; private set; }
            public DataColumn HasSuggestedSolutionColumn { get; private set; }
            public DataColumn SuggestedSolutionColumn { get; private set; }
            public DataColumn FolderColumn { get; private set; }
            public DataColumn FileNameColumn { get; private set; }
            public DataColumn LinesColumn { get; private set; }

            public CommentsRow NewCommentsRow()
            {
                return (CommentsRow)NewRow();
            }

            public void AddCommentsRow(CommentsRow row)
            {
                Rows.Add(row);
            }

            protected override DataTable CreateInstance()
            {
                return new CommentsDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(CommentsRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new CommentsRow(builder);
            }
        }

        public class CommentsRow : DataRow
        {
            private readonly CommentsDataTable table;

            internal CommentsRow(DataRowBuilder builder)
                : base(builder)
            {
                table = (CommentsDataTable)Table;
            }

            public int Id
            {
                get { return (int)this[table.IdColumn]; }
                set { this[table.IdColumn] = value; }
            }

            public Guid ReviewId
            {
                get { return (Guid)this[table.ReviewIdColumn]; }
                set { this[table.ReviewIdColumn] = value; }
            }

            public string Author
            {
                get { return GetString(this, table.AuthorColumn); }
                set { SetString(this, table.AuthorColumn, value); }
            }

            public string Text
            {
                get { return GetString(this, table.TextColumn); }
                set { SetString(this, table.TextColumn, value); }
            }

            public int CommentType
            {
                get { return (int)this[table.CommentTypeColumn]; }
                set { this[table.CommentTypeColumn] = value; }
            }

            public int CommentStatus
            {
                get { return (int)this[table.CommentStatusColumn]; }
                set { this[table.CommentStatusColumn] = value; }
            }

            public int HasSuggestedSolution
            {
                get { return (int)this[table.HasSuggestedSolutionColumn]; }
                set { this[table.HasSuggestedSolutionColumn] = value; }
            }

            public string SuggestedSolution
            {
                get { return GetString(this, table.SuggestedSolutionColumn); }
                set { SetString(this, table.SuggestedSolutionColumn, value); }
            }

            public string Folder
            {
                get { return GetString(this, table.FolderColumn); }
                set { SetString(this, table.FolderColumn, value); }
            }

            public string FileName
            {
                get { return GetString(this, table.FileNameColumn); }
                set { SetString(this, table.FileNameColumn, value); }
            }

            public string Lines
            {
                get { return GetString(this, table.LinesColumn); }
                set { SetString(this, table.LinesColumn, value); }
            }
        }

        /// <summary>
        /// The repositories of a review (relation "Repositories") with the text of their revisions.
        /// </summary>
        public class RepositoriesDataTable : DataTable
        {
            public RepositoriesDataTable()
                : base("Repositories")
            {
                ReviewIdColumn = Columns.Add("ReviewId", typeof(Guid));
                RevisionsColumn = Columns.Add("Revisions", typeof(string));
            }

            public DataColumn ReviewIdColumn { get; private set; }
            public DataColumn RevisionsColumn { get; private set; }

            public RepositoriesRow NewRepositoriesRow()
            {
                return (RepositoriesRow)NewRow();
            }

            public void AddRepositoriesRow(RepositoriesRow row)
            {
                Rows.Add(row);
            }

            protected override DataTable CreateInstance()
            {
                return new RepositoriesDataTable();
            }

            protected override Type GetRowType()
            {
                return typeof(RepositoriesRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new RepositoriesRow(builder);
            }
        }

        public class RepositoriesRow : DataRow
        {
            private readonly RepositoriesDataTable table;

            internal RepositoriesRow(DataRowBuilder builder)
                : base(builder)
            {
                table = (RepositoriesDataTable)Table;
            }

            public Guid ReviewId
            {
                get { return (Guid)this[table.ReviewIdColumn]; }
                set { this[table.ReviewIdColumn] = value; }
            }

            public string Revisions
            {
                get { return GetString(this, table.RevisionsColumn); }
                set { SetString(this, table.RevisionsColumn, value); }
            }
        }
    }
}
