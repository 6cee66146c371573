/*
 * Models one file changed in a review edition: its path, its previous path and the operation on
 * it. An indexed key links it to the edition, and an optional key links it to a guessed assignee
 * user.
 */
using Devart.ReviewAssistant.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Devart.ReviewAssistant.Data
{
  public class FileItem : IDeletableDataModel, IIdDataModel, IRowInfoDataModel
  {
    public FileItem()
    {
      RowInfo = new RowInfo();
    }

    public virtual Guid Id { get; set; }
    public virtual string RelativePath { get; set; }
    public virtual string OldRelativePath { get; set; }
    public virtual FileItemOperation Operation { get; set; }

    [Index("FileItemsReviewEditionIdIndex")] 
    public virtual Guid ReviewEditionId { get; set; }

    [ForeignKey("ReviewEditionId")]
    public virtual ReviewEdition Edition { get; set; }

    /// <summary>
    /// Nullable, so a file may have no guessed assignee; the navigation property for this key is
    /// named User.
    /// </summary>
    public virtual Guid? GuessedAssigneeId { get; set; }

    [ForeignKey("GuessedAssigneeId")]
    public virtual User User { get; set; }
    public virtual RowInfo RowInfo { get; set; }
    public virtual bool IsDeleted { get; set; }
  }
}
