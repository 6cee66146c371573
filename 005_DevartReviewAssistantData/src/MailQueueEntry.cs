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

    public virtual RowInfo RowInfo { get; set; }
  }
}
