/*
 * Plain mutable record of a work item's number, title and URI. WorkItemService picks the handler
 * that opens the item from the scheme of its URI, so Uri must be set before navigation.
 */
namespace Devart.ReviewAssistant.WorkItems
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    /// <summary>
    /// Represents a work item.
    /// </summary>
    public class WorkItem
    {
        private int id;

        private string title;

        private Uri uri;

        /// <summary>
        /// Ids of the requested revisions this work item is related to; null until Intersect is called.
        /// </summary>
        private HashSet<string> revisionIds;

        /// <summary>
        /// Initializes a new instance of the <see cref="WorkItem"/> class.
        /// </summary>
        /// <param name="id">The work item number as text.</param>
        /// <param name="title">The work item title.</param>
        public WorkItem(string id, string title)
        {
            this.Id = int.Parse(id, CultureInfo.InvariantCulture);
            this.Title = title;
        }

        /// <summary>
        /// Narrows the revisions this work item is related to down to those in the given set; the
        /// first call takes the set as it is.
        /// </summary>
        /// <param name="revisionIdSet">Ids of revisions.</param>
        public void Intersect(HashSet<string> revisionIdSet)
        {
            if (this.revisionIds == null)
                this.revisionIds = new HashSet<string>(revisionIdSet);
            else
                this.revisionIds.IntersectWith(revisionIdSet);
        }

        /// <summary>
        /// Gets or sets the work item identifier.
        /// </summary>
        public int Id
        {
            get
            {
                return this.id;
            }

            set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets or sets the work item title.
        /// </summary>
        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                this.title = value;
            }
        }

        /// <summary>
        /// Gets or sets a pointer to the work item.
        /// </summary>
        public Uri Uri
        {
            get
            {
                return this.uri;
            }

            set
            {
                this.uri = value;
            }
        }

        /// <summary>
        /// Returns a string representation of this object.
        /// </summary>
        /// <returns>A string representation of this object.</returns>
        public override string ToString()
        {
            // Formats with the current culture as "#", then Id, a colon and Title, so Id 42 and
            // Title "Login fails" give "#42: Login fails". A null Title leaves the text after the
            // colon empty.
            return string.Format(CultureInfo.CurrentCulture, "#{0}: {1}", this.Id, this.Title);
        }
    }
}
