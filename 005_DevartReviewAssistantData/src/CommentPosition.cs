/*
 * Stores the code snapshot of one comment at one revision; CommentId and Revision form the
 * composite key, in that column order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Data
{
  public class CommentPosition : IRowInfoDataModel
  {
    string _revision;

    public CommentPosition()
    {
      RowInfo = new RowInfo();
      _revision = string.Empty;
    }

    [Key, Column(Order = 1), Index("CommentPositionsCommentIdIndex")]
    public virtual Guid CommentId { get; set; }

    [ForeignKey("CommentId")]
    public virtual Comment Comment { get; set; }

    [Key, Column(Order = 2)]
    public virtual string Revision
    {
      get { return _revision; }
      set
      {
        // Revision is a key column, so a null value is turned into an empty string; the
        // constructor sets the same default.
        if (value == null)
        {
          _revision = string.Empty;
        }
        else
        {
          _revision = value;
        }
      }
    }

    public virtual string CodeSnapEx { get; set; }

    public virtual RowInfo RowInfo { get; set; }
  }
}
