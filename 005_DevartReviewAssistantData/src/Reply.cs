/*
 * Models a reply to a comment, with its text, its author and an indexed CommentId that
 * Comment.Replies collects by.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Devart.ReviewAssistant.Data
{
  public class Reply : IDeletableDataModel, IIdDataModel, IRowInfoDataModel
  {
    public Reply()
    {
      RowInfo = new RowInfo();
    }

    public virtual Guid Id { get; set; }
    public virtual string Text { get; set; }
    public virtual Guid AuthorId { get; set; }

    [ForeignKey("AuthorId")]
    public virtual User Author { get; set; }

    /// <summary>
    /// Indexed, so a comment's replies are found without a full scan.
    /// </summary>
    [Index("RepliesCommentIdIndex")] 
    public virtual Guid CommentId { get; set; }

    [ForeignKey("CommentId")]
    public virtual Comment Comment { get; set; }

    public virtual RowInfo RowInfo { get; set; }
    public virtual bool IsDeleted { get; set; }
  }
}
