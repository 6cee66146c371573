/*
 * Models a code review in a project: its title, status, author, optional moderator, and a
 * NumericId beside the Guid key. Its reviewers, watchers, assignees and repositories hang off it
 * as collections, and each ReviewRepository in turn holds editions of changed files.
 */
using Devart.ReviewAssistant.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Devart.ReviewAssistant.Data
{
  public class Review : IDeletableDataModel, IIdDataModel, IRowInfoDataModel
  {
    public Review()
    {
      RowInfo = new RowInfo();
    }

    [Key]
    public virtual Guid Id { get; set; }
    public virtual int NumericId { get; set; }
    public virtual string Title { get; set; }
    public virtual ReviewStatus Status { get; set; }
    public virtual Guid AuthorId { get; set; }

    [ForeignKey("AuthorId")]
    public virtual User Author { get; set; }

    /// <summary>
    /// Nullable, so a review may have no moderator.
    /// </summary>
    public virtual Guid? ModeratorId { get; set; }

    [ForeignKey("ModeratorId")]
    public virtual User Moderator { get; set; }

    public virtual Guid ProjectId { get; set; }

    [ForeignKey("ProjectId")]
    public virtual Project Project { get; set; }

    public virtual RowInfo RowInfo { get; set; }
    public virtual bool IsDeleted { get; set; }
    /// <summary>
    /// Reviewer rows carry a per-user status, while Assignees and Watchers only link users.
    /// </summary>
    public virtual ICollection<Reviewer> Reviewers { get; set; }
    public virtual ICollection<ReviewRepository> Repositories { get; set; }
    public virtual ICollection<ReviewAssignee> Assignees { get; set; }
    public virtual ICollection<Watcher> Watchers { get; set; }
  }
}
