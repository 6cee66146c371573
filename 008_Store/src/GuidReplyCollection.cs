using System;
using System.Collections.Generic;

namespace Devart.ReviewAssistant.Models
{
  /// <summary>
  /// The storage's replies; they are also grouped by their comment.
  /// </summary>
  public class GuidReplyCollection : GuidItemCollection<Reply>
  {
    /// <summary>
    /// Returns the replies of each comment, in the order of the collection.
    /// </summary>
    public Dictionary<Guid, List<Reply>> GetCommentToRepliesMap()
    {
      Dictionary<Guid, List<Reply>> map = new Dictionary<Guid, List<Reply>>();
      foreach (Reply reply in this)
      {
        List<Reply> replies;
        if (!map.TryGetValue(reply.CommentId, out replies))
        {
          replies = new List<Reply>();
          map.Add(reply.CommentId, replies);
        }
        replies.Add(reply);
      }
      return map;
    }
  }
}
