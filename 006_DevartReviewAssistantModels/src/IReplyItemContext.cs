/*
 * Extends the reply lookup with a query for all replies of one comment.
 */
using System;
using System.Collections.Generic;

namespace Devart.ReviewAssistant.Models
{
    public interface IReplyItemContext: IItemsContext<Reply>
    {
        List<Reply> GetReplies(Guid commentId);
    }
}
