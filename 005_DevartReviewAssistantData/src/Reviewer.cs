/*
 * Join row that names a user as a reviewer of a review, with a per-reviewer status; ReviewId is
 * indexed for loading a review's reviewers.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Devart.ReviewAssistant.Common;

namespace Devart.ReviewAssistant.Data
{
  public class Reviewer
  {
    public virtual Guid Id { get; set; }

    public virtual ReviewerStatus Status { get; set; }

    [Index("ReviewersReviewIdIndex")] 
    public virtual Guid ReviewId { get; set; }

    [ForeignKey("ReviewId")]
    public virtual Review Review { get; set; }

    public virtual Guid UserId { get; set; }

    [ForeignKey("UserId")]
    public virtual User User { get; set; }
  }
}
