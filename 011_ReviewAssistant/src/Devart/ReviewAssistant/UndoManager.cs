/*
 * Holds comment items in lists keyed by integer. The dictionary is created once and exposed
 * directly, for callers to fill and read.
 */
using System;
using System.Collections.Generic;
using Devart.ReviewAssistant.Store;

namespace Devart.ReviewAssistant
{
    public class UndoManager
    {
        private readonly Dictionary<Int32, List<CommentCacheItem>> _cache;

        public UndoManager()
        {
            _cache = new Dictionary<Int32, List<CommentCacheItem>>();
        }

        public Dictionary<Int32, List<CommentCacheItem>> Cache
        {
            get { return _cache; }
        }
    }
}
