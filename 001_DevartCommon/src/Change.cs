/*
 * Immutable pair of a new and an old value of the same type.
 */
namespace Devart.Common {
    public class Change<T> {
        private T newItem;
        private T oldItem;

        /// <summary>
        /// Argument order: the new value comes first. Both values are set only here.
        /// </summary>
        public Change(T newItem, T oldItem) {
            this.SetNew(newItem);
            this.SetOld(oldItem);
        }

        public T New {
            get { return this.newItem; }
        }

        private void SetNew(T item) {
            this.newItem = item;
        }

        public T Old {
            get { return this.oldItem; }
        }

        private void SetOld(T item) {
            this.oldItem = item;
        }
    }
}
