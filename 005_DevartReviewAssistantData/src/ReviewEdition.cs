/*
 * Models one numbered edition of a review repository: its revisions, its base revision and the
 * files changed. An indexed key links it to the ReviewRepository that lists its editions.
 */
using Devart.ReviewAssistant.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Devart.ReviewAssistant.Data
{
  public class ReviewEdition : IDeletableDataModel, IIdDataModel, IRowInfoDataModel
  {
    public ReviewEdition()
    {
      RowInfo = new RowInfo();
    }

    public virtual Guid Id { get; set; }
    public virtual string RevisionsEx { get; set; }
    public virtual string BaseRevision { get; set; }
    public virtual int EditionNo { get; set; }

    /// <summary>
    /// Indexed for loading all editions of a review repository.
    /// </summary>
    [Index("ReviewEditionsReviewRepositoryIdIndex")] 
    public virtual Guid ReviewRepositoryId { get; set; }

    [ForeignKey("ReviewRepositoryId")]
    public virtual ReviewRepository ReviewRepository { get; set; }

    public virtual RowInfo RowInfo { get; set; }
    public virtual bool IsDeleted { get; set; }
    public virtual ICollection<FileItem> FileItems { get; set; }
  }
}
