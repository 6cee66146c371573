/*
 * Entity Framework model of a review comment, keyed by Id. Each comment belongs to a project and
 * an author. Nullable keys can also tie it to an assignee, a review and a repository. It owns its
 * replies and its per-revision positions. IsDeleted marks deletion, and RowInfo holds the row's
 * creation time, modification time and version.
 */
using Devart.ReviewAssistant.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Devart.ReviewAssistant.Data
{
  public class Comment : IDeletableDataModel, IIdDataModel, IRowInfoDataModel
  {
    public Comment()
    {
      // EF complex-type properties may not be null when saved, so a new comment starts with an
      // empty RowInfo.
      RowInfo = new RowInfo();
    }

    public virtual Guid Id { get; set; }
    public virtual int NumericId { get; set; }
    public virtual CommentStatus Status { get; set; }
    public virtual CommentType Type { get; set; }
    public virtual string RelativePath { get; set; }
    public virtual string Revision { get; set; }
    public virtual string Text { get; set; }
    public virtual Guid ProjectId { get; set; }

    [ForeignKey("ProjectId")]
    public virtual Project Project { get; set; }

    public virtual Guid AuthorId { get; set; }

    [ForeignKey("AuthorId")]
    public virtual User Author { get; set; }

    public virtual Guid? AssigneeId { get; set; }

    [ForeignKey("AssigneeId")]
    public virtual User Assignee { get; set; }

    [Index("CommentsReviewIdIndex")]
    public virtual Guid? ReviewId { get; set; }

    [ForeignKey("ReviewId")]
    public virtual Review Review { get; set; }

    public virtual Guid? RepositoryId { get; set; }

    [ForeignKey("RepositoryId")]
    public virtual Repository Repository { get; set; }

    public virtual RowInfo RowInfo { get; set; }
    public virtual bool IsDeleted { get; set; }

    public virtual ICollection<Reply> Replies { get; set; }
    public virtual ICollection<CommentPosition> Positions { get; set; }
  }
}
