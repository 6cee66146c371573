/*
 * Immutable pair of a comment id and a file path; the private setters are used only by the
 * constructor, so both values are fixed at creation.
 */
using System;

using Devart.ReviewAssistant.Models;

namespace Devart.ReviewAssistant.Store
{
    public class CommentNavigationParams
    {
        private Guid _commentId;
        private String _filePath;

        public CommentNavigationParams(Guid commentId, String filePath)
        {
            CommentId = commentId;
            FilePath = filePath;
        }


        public Guid CommentId
        {
            get { return _commentId; }
            private set { _commentId = value; }
        }

        public String FilePath
        {
            get { return _filePath; }
            private set { _filePath = value; }
        }
    }
}
