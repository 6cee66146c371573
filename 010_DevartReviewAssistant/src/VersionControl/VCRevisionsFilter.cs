/*
 * Holds the criteria for selecting revisions: ancestor and descendant revision ids, a count limit,
 * branch, author, path and an optional date range. Every public constructor forwards to one
 * private constructor, which checks the date range and turns a zero count into no limit. All
 * values are read-only after construction. Criteria a constructor does not take become empty
 * strings, a zero count or null dates. The copy constructor takes every criterion except the dates
 * from an existing filter, which must be non-null.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    using System;

    /// <summary>
    /// Filters changesets by some criteria.
    /// </summary>
    public class VCRevisionsFilter
    {
        private string author;

        private string branch;

        /// <summary>
        /// Never 0 after construction, because 0 becomes int.MaxValue; negative values are stored
        /// unchanged.
        /// </summary>
        private int maxCount;

        /// <summary>
        /// Null when the constructor used has no date range or the caller passes null.
        /// </summary>
        private DateTime? startDate;

        /// <summary>
        /// Exposed as EndDate; finishDate is only the field and constructor parameter name.
        /// </summary>
        private DateTime? finishDate;

        /// <summary>
        /// Empty when the date-only constructor is used.
        /// </summary>
        private string parentRevisionId;

        /// <summary>
        /// Set only by the three-argument constructor or copied by the filter-plus-dates
        /// constructor; the other constructors store an empty string.
        /// </summary>
        private string descendantRevisionId;

        private string relativePath;

        /// <summary>
        /// Initializes a new instance of the VCRevisionsFilter class.
        /// </summary>
        /// <param name="parentRevisionId">A unique identifier of an ancestor revision. Changesets between it and its descendants are returned.</param>
        public VCRevisionsFilter(string parentRevisionId)
            : this(parentRevisionId, string.Empty, 0, string.Empty, string.Empty, string.Empty, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VCRevisionsFilter class.
        /// </summary>
        /// <param name="parentRevisionId">A unique identifier of an ancestor revision. Changesets between it and its descendants are returned.</param>
        /// <param name="maxCount">Specifies how many changesets will be returned at most.</param>
        /// <param name="branch">A branch that returned changesets must belong to.</param>
        /// <param name="author">An author of changesets to be returned.</param>
        /// <param name="relativePath">A directory or file path that returned changesets must affect.</param>
        public VCRevisionsFilter(string parentRevisionId, int maxCount, string branch, string author, string relativePath)
            : this(parentRevisionId, string.Empty, maxCount, branch, author, relativePath, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VCRevisionsFilter class.
        /// </summary>
        /// <param name="startDate">Starting date.</param>
        /// <param name="endDate">Ending date.</param>
        public VCRevisionsFilter(DateTime? startDate, DateTime? endDate)
            : this(string.Empty, string.Empty, 0, string.Empty, string.Empty, string.Empty, startDate, endDate)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VCRevisionsFilter class.
        /// </summary>
        /// <param name="filter">An original <see cref="VCRevisionsFilter"/> object, from which additional properties are taken.</param>
        /// <param name="startDate">Starting date.</param>
        /// <param name="endDate">Ending date.</param>
        public VCRevisionsFilter(VCRevisionsFilter filter, DateTime? startDate, DateTime? endDate)
            : this(filter.ParentRevisionId, filter.DescendantRevisionId, filter.MaxCount, filter.Branch, filter.Author, filter.RelativePath, startDate, endDate)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VCRevisionsFilter class.
        /// </summary>
        /// <param name="parentRevisionId">A unique identifier of an ancestor revision. Changesets between it and its descendants are returned.</param>
        /// <param name="descendantRevisionId">A unique identifier of a descendant revision. Changesets between it and its parents are returned.</param>
        /// <param name="maxCount">Specifies how many changesets will be returned at most.</param>
        public VCRevisionsFilter(string parentRevisionId, string descendantRevisionId, int maxCount)
            : this(parentRevisionId, descendantRevisionId, maxCount, string.Empty, string.Empty, string.Empty, null, null)
        {
        }

        /// <summary>
        /// Every public constructor ends here, so the date check and the count rule below apply to
        /// all of them.
        /// </summary>
        private VCRevisionsFilter(string parentRevisionId, string descendantRevisionId, int maxCount, string branch, string author, string relativePath, DateTime? startDate, DateTime? finishDate)
        {
            // A comparison of nullable dates is false when either side is null, so this throws
            // only when both dates are set and the start is later. A start one day after the
            // finish throws, while equal dates, or a start with a null finish, are accepted.
            if (startDate > finishDate)
            {
                throw new ArgumentException("Start date must be less than or equal to finish date.");
            }

            this.ParentRevisionId = parentRevisionId;
            this.DescendantRevisionId = descendantRevisionId;
            // 0 is read as no limit, so new VCRevisionsFilter("r1") ends up with MaxCount equal to
            // int.MaxValue. Any other value, including a negative one, is kept.
            if (maxCount == 0)
            {
                this.MaxCount = int.MaxValue;
            }
            else
            {
                this.MaxCount = maxCount;
            }

            this.Branch = branch;
            this.Author = author;
            this.RelativePath = relativePath;
            // Dates are stored as given, with no conversion of kind or time zone.
            this.StartDate = startDate;
            this.EndDate = finishDate;
        }

        /// <summary>
        /// Gets an author of changesets to be returned.
        /// </summary>
        public string Author
        {
            get
            {
                return this.author;
            }

            private set
            {
                this.author = value;
            }
        }

        /// <summary>
        /// Gets a branch that returned changesets must belong to.
        /// </summary>
        public string Branch
        {
            get
            {
                return this.branch;
            }

            private set
            {
                this.branch = value;
            }
        }

        /// <summary>
        /// Gets a unique identifier of a descendant revision. Changesets between it and its parents are returned.
        /// </summary>
        public string DescendantRevisionId
        {
            get
            {
                return this.descendantRevisionId;
            }

            private set
            {
                this.descendantRevisionId = value;
            }
        }

        /// <summary>
        /// Gets a value indicating how many changesets will be returned at most.
        /// </summary>
        public int MaxCount
        {
            get
            {
                return this.maxCount;
            }

            private set
            {
                this.maxCount = value;
            }
        }

        /// <summary>
        /// Gets a unique identifier of an ancestor revision. Changesets between it and its descendants are returned.
        /// </summary>
        public string ParentRevisionId
        {
            get
            {
                return this.parentRevisionId;
            }

            private set
            {
                this.parentRevisionId = value;
            }
        }

        /// <summary>
        /// Gets a directory or file path that returned changesets must affect.
        /// </summary>
        public string RelativePath
        {
            get
            {
                return this.relativePath;
            }

            private set
            {
                this.relativePath = value;
            }
        }

        /// <summary>
        /// Gets a date and time that returned changesets must be later.
        /// </summary>
        public DateTime? StartDate
        {
            get
            {
                return this.startDate;
            }

            private set
            {
                this.startDate = value;
            }
        }

        /// <summary>
        /// Gets a date and time that returned changesets must be sooner.
        /// </summary>
        public DateTime? EndDate
        {
            get
            {
                return this.finishDate;
            }

            private set
            {
                this.finishDate = value;
            }
        }
    }
}
