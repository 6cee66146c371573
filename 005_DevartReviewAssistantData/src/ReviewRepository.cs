/*
 * Links a review to a repository. It holds the branches under review, whether files may be added,
 * and the editions made in that repository for the review.
 */
using Devart.ReviewAssistant.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;

namespace Devart.ReviewAssistant.Data
{
  public class ReviewRepository : IDeletableDataModel, IIdDataModel, IRowInfoDataModel
  {
    public ReviewRepository()
    {
      RowInfo = new RowInfo();
    }

    public virtual Guid Id { get; set; }
    public virtual bool AllowFileAdd { get; set; }
    public virtual Guid RepositoryId { get; set; }

    [ForeignKey("RepositoryId")]
    public virtual Repository Repository { get; set; }

    /// <summary>
    /// ReviewId is not indexed here, unlike the review keys in Reviewer and Comment.
    /// </summary>
    public virtual Guid ReviewId { get; set; }

    [ForeignKey("ReviewId")]
    public virtual Review Review { get; set; }

    public virtual RowInfo RowInfo { get; set; }
    public virtual bool IsDeleted { get; set; }
    public virtual string Branches { get; set; }

    public virtual ICollection<ReviewEdition> Editions { get; set; }
  }
}
