/*
 * Identifies the parent of a comment as a review or a project, by a type tag and the parent's id,
 * with value equality over both. The Review and Project properties look the id up in
 * Storage.Instance on every access. They return null when the item is not in storage or the type
 * does not match.
 */
using System;
using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
    public class CommentParentId : IEquatable<CommentParentId>
    {
        /// <summary>
        /// Unknown type with an empty Guid; both Review and Project return null for it.
        /// </summary>
        public CommentParentId()
            : this(CommentParentType.Unknown, Guid.Empty)
        {
        }

        /// <summary>
        /// The review must not be null, since its Id is read at construction.
        /// </summary>
        public CommentParentId(Review review)
            : this(CommentParentType.Review, review.Id)
        {
        }

        public CommentParentId(Project project)
            : this(CommentParentType.Project, project.Id)
        {
        }

        CommentParentId(CommentParentType type, Guid itemId)
        {
            Type = type;
            ItemId = itemId;
        }


        public readonly CommentParentType Type;
        public readonly Guid ItemId;

        
        public Review Review
        {
            get
            {
                if (Type == CommentParentType.Review)
                    return Storage.Instance.Reviews.GetItemById(ItemId);
                return null;
            }
        }
        
        public Project Project
        {
            get
            {
                if (Type == CommentParentType.Project)
                    return Storage.Instance.Projects.GetItemById(ItemId);
                // For a review parent the project is reached through the review, so it is null
                // when that review is missing from storage.
                if (Type == CommentParentType.Review)
                {
                    Review review = Storage.Instance.Reviews.GetItemById(ItemId);
                    if (review != null)
                        return review.Project;
                }
                return null;
            }
        }


        /// <summary>
        /// A comment with a ReviewId belongs to that review; otherwise it is a project-level
        /// comment under its ProjectId.
        /// </summary>
        public static CommentParentId FromComment(Comment comment)
        {
            if (comment.ReviewId != null)
                return new CommentParentId(CommentParentType.Review, comment.ReviewId.Value);

            return new CommentParentId(CommentParentType.Project, comment.ProjectId);
        }

        #region IEquatable<CommentParentId> Members

        public static Boolean operator ==(CommentParentId c1, CommentParentId c2)
        {
            if (ReferenceEquals(c1, c2))
                return true;

            // Casting to Object compares references, avoiding a recursive call to this operator;
            // two nulls were already caught by ReferenceEquals.
            if (((Object)c1) == null)
                return false;

            if (((Object)c2) == null)
                return false;

            return c1.Equals(c2);
        }

        public static Boolean operator !=(CommentParentId c1, CommentParentId c2)
        {
            return !(c1 == c2);
        }

        public Boolean Equals(CommentParentId other)
        {
            return !Object.ReferenceEquals(other, null) && Type == other.Type && ItemId == other.ItemId;
        }

        #endregion

        #region Object Members

        public override Boolean Equals(Object obj)
        {
            CommentParentId other = obj as CommentParentId;
            return !Object.ReferenceEquals(other, null) && Equals(other);
        }

        /// <summary>
        /// Equal instances share Type and ItemId, so combining their hashes by XOR stays consistent
        /// with Equals.
        /// </summary>
        public override Int32 GetHashCode()
        {
            return Type.GetHashCode() ^ ItemId.GetHashCode();
        }

        #endregion
    }
}
