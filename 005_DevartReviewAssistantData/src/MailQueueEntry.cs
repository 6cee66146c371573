using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace Devart.ReviewAssistant.Data
{
  public class MailQueueEntry
  {
    public MailQueueEntry()
    {
      RowInfo = new RowInfo();
    }

    public virtual Guid Id { get; set; }
    public virtual Guid RecipientId { get; set; }
    public virtual Guid SenderId { get; set; }
    public virtual string Subject { get; set; }
    public virtual string Body { get; set; }

    [ForeignKey("RecipientId")]
    public virtual User Recipient { get; set; }

    [ForeignKey("SenderId")]
    public virtual User Sender { get; set; }

    public Guid ReferenceId { get; set; }

    // The failed attempts to send the mail (the queue keeps it), as the migration that made the table has them.
    public virtual DateTime LastRetry { get; set; }
    public virtual int NumberOfAttempts { get; set; }

    public virtual RowInfo RowInfo { get; set; }
  }
}
