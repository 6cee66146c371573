/*
 * Join row that links a user to a review as a watcher, with its own Guid key and no status or row
 * metadata.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Devart.ReviewAssistant.Data
{
  public class Watcher
  {
    public virtual Guid Id { get; set; }
    public virtual Guid ReviewId { get; set; }

    [ForeignKey("ReviewId")]
    public virtual Review Review { get; set; }

    public virtual Guid UserId { get; set; }

    [ForeignKey("UserId")]
    public virtual User User { get; set; }
  }
}
