/*
 * Models one revision as a set of descriptive fields that are read-only after construction, plus
 * parent and child lists that callers can modify. Identity rests on Id alone: Equals and
 * GetHashCode compare and hash only Id. Two instances with the same Id but different authors,
 * dates or links therefore count as the same revision in collections and lookups.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Represents a version control revision, or a changeset.
    /// </summary>
    public class VCRevision : IEquatable<VCRevision>
    {
        /// <summary>
        /// The id git gives changes that are not committed yet (the all-zero object name).
        /// </summary>
        public const string UnCommittedRevisionId = "0000000000000000000000000000000000000000";

        private string author;

        private string branch;

        /// <summary>
        /// Every constructor creates it empty. The setter is private, but any caller can modify the
        /// list it exposes.
        /// </summary>
        private IList<VCRevision> children;

        /// <summary>
        /// DateTime.MinValue when the single-argument constructor is used.
        /// </summary>
        private DateTime dateTime;

        private string description;

        /// <summary>
        /// Equal to id when only an id is given; otherwise it holds whatever the caller passes.
        /// </summary>
        private string displayId;

        private string id;

        /// <summary>
        /// Like children, starts as an empty list that callers may modify. Nothing here keeps the
        /// parents and children of linked revisions in step.
        /// </summary>
        private IList<VCRevision> parents;

        /// <summary>
        /// Initializes a new instance of the VCRevision class.
        /// </summary>
        /// <param name="id">An identifier of a changeset.</param>
        public VCRevision(string id)
            : this(id, id, string.Empty, DateTime.MinValue, string.Empty, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VCRevision class.
        /// </summary>
        /// <param name="id">The unique identifier of a changeset.</param>
        /// <param name="displayId">The user-friendly identifier of a changeset.</param>
        /// <param name="author">The author of the changeset.</param>
        /// <param name="dateTime">The date and time that the changeset was created.</param>
        /// <param name="description">The description of the changeset.</param>
        public VCRevision(string id, string displayId, string author, DateTime dateTime, string description)
            : this(id, displayId, author, dateTime, description, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the VCRevision class.
        /// </summary>
        /// <param name="id">The unique identifier of a changeset.</param>
        /// <param name="displayId">The user-friendly identifier of a changeset.</param>
        /// <param name="author">The author of the changeset.</param>
        /// <param name="dateTime">The date and time that the changeset was created.</param>
        /// <param name="description">The description of the changeset.</param>
        /// <param name="branch">The branch that this revision belong to.</param>
        public VCRevision(string id, string displayId, string author, DateTime dateTime, string description, string branch)
        {
            // Stores each argument as given, and null strings are accepted. Branch is an empty
            // string when the five-argument constructor is used.
            this.Id = id;
            this.DisplayId = displayId;
            this.Author = author;
            this.DateTime = dateTime;
            this.Description = description;
            this.Branch = branch;
            // Each revision gets its own new lists, so links added to one revision never appear on
            // another.
            this.Children = new List<VCRevision>();
            this.Parents = new List<VCRevision>();
        }

        /// <summary>
        /// Gets the author of the changeset.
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
        /// Gets the branch that this revision belong to.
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
        /// Gets the child changesets.
        /// </summary>
        public IList<VCRevision> Children
        {
            get
            {
                return this.children;
            }

            private set
            {
                this.children = value;
            }
        }

        /// <summary>
        /// Gets the date and time that the changeset was created.
        /// </summary>
        public DateTime DateTime
        {
            get
            {
                return this.dateTime;
            }

            private set
            {
                this.dateTime = value;
            }
        }

        /// <summary>
        /// Gets the description of the changeset.
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }

            private set
            {
                this.description = value;
            }
        }

        /// <summary>
        /// Gets the user-friendly identifier of a changeset.
        /// </summary>
        public string DisplayId
        {
            get
            {
                return this.displayId;
            }

            private set
            {
                this.displayId = value;
            }
        }

        /// <summary>
        /// Gets the unique identifier of a changeset.
        /// </summary>
        public string Id
        {
            get
            {
                return this.id;
            }

            private set
            {
                this.id = value;
            }
        }

        /// <summary>
        /// Gets the parent changesets.
        /// </summary>
        public IList<VCRevision> Parents
        {
            get
            {
                return this.parents;
            }

            private set
            {
                this.parents = value;
            }
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current revision.
        /// </summary>
        /// <param name="obj">The object to compare with the current revision.</param>
        /// <returns>True if the specified <see cref="Object"/> is equal to this structure; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            VCRevision revision = obj as VCRevision;
            // Null and non-revision objects return false before the typed Equals runs.
            return revision != null && this.Equals(revision);
        }

        /// <summary>
        /// Determines whether the specified object is equal to the current revision.
        /// </summary>
        /// <param name="other">The object to compare with the current revision.</param>
        /// <returns>True if the specified <see cref="Object"/> is equal to this structure; otherwise, false.</returns>
        public bool Equals(VCRevision other)
        {
            // A null other is unequal; otherwise only the Id strings are compared, using ordinal
            // string equality.
            if (other == null)
            {
                return false;
            }

            return this.Id == other.Id;
        }

        /// <summary>
        /// Returns a hash code for the current revision.
        /// </summary>
        /// <returns>A hash code for the current revision.</returns>
        public override int GetHashCode()
        {
            // Hashes only Id, matching Equals, so revisions behave consistently as dictionary keys
            // or set members. Id must be non-null here, since its own GetHashCode is called.
            return this.Id.GetHashCode();
        }
    }
}
