/*
 * Membership row that joins a user to a project with a role. Both keys are required, and it
 * carries the same IsDeleted flag and RowInfo as the other deletable models.
 */
using Devart.ReviewAssistant.Common;
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Devart.ReviewAssistant.Data
{
  public class ProjectUser : IDeletableDataModel, IIdDataModel, IRowInfoDataModel
  {
    public ProjectUser()
    {
      RowInfo = new RowInfo();
    }

    public virtual Guid Id { get; set; }
    /// <summary>
    /// The role applies to this one project only.
    /// </summary>
    public virtual ProjectRole Role { get; set; }
    public virtual Guid UserId { get; set; }

    [ForeignKey("UserId")]
    public virtual User User { get; set; }

    public virtual Guid ProjectId { get; set; }

    [ForeignKey("ProjectId")]
    public virtual Project Project { get; set; }

    public virtual RowInfo RowInfo { get; set; }
    public virtual bool IsDeleted { get; set; }
  }
}
