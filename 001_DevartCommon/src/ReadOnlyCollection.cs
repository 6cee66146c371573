using System.Collections.Generic;

namespace Devart.Common {
    /// <summary>
    /// A read-only view of a list.
    /// </summary>
    public class ReadOnlyCollection<T> : System.Collections.ObjectModel.ReadOnlyCollection<T> {
        public ReadOnlyCollection(IList<T> list) : base(list) {
        }
    }

    public static class ReadOnlyCollection {
        public static ReadOnlyCollection<T> Create<T>(IList<T> list) {
            return new ReadOnlyCollection<T>(list);
        }
    }
}
