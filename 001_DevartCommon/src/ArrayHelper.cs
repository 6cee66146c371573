/*
 * Splits IDs into sorted lists of at most 1000 each.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Devart.Common
{
    public static class ArrayHelper
    {
        public static IEnumerable<List<Guid>> GetIdChunks(IEnumerable<Guid> items) {
            return GetIdChunks<Guid>(items, i => i);
        }

        /// <summary>
        /// Lazy: items are projected, sorted and split on first enumeration; duplicates stay.
        /// Example: 2500 IDs give chunks of 1000, 1000 and 500; exactly 1000 give one chunk; none
        /// give no chunk.
        /// </summary>
        public static IEnumerable<List<Guid>> GetIdChunks<T>(IEnumerable<T> items, Func<T, Guid> getId) {
            List<Guid> ids = items.Select(getId).ToList();
            ids.Sort();
            if (ids.Count > 0)
            {
                int i;
                for (i = 0; ids.Count > i + 1000; i += 1000) {
                    yield return ids.GetRange(i, 1000);
                }
                yield return ids.GetRange(i, ids.Count - i);
            }
         }
    }
}
