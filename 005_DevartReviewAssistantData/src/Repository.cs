/*
 * Models a project's source repository, with its connection details in the RepositoryInfo complex
 * type, a default working directory and a description.
 */
using Devart.ReviewAssistant.Common;
using System;
using System.ComponentModel.DataAnnotations.Schema;


namespace Devart.ReviewAssistant.Data
{
  public class Repository : IDeletableDataModel, IIdDataModel, IRowInfoDataModel
  {
    public Repository()
    {
      // Both complex types are created here because EF does not allow them to be null when saving.
      Info = new RepositoryInfo();
      RowInfo = new RowInfo();
    }

    public virtual Guid Id { get; set; }
    public virtual RepositoryInfo Info { get; set; }
    public virtual string DefaultWorkingDirectory { get; set; }
    public virtual string Description { get; set; }
    public virtual Guid ProjectId { get; set; }

    [ForeignKey("ProjectId")]
    public virtual Project Project { get; set; }

    public virtual RowInfo RowInfo { get; set; }

    public virtual bool IsDeleted { get; set; }
  }
}
