/*
 * Identifies a selectable item by a Guid.
 */
using System;

namespace Devart.ReviewAssistant
{
    public class GuidSelectableItemIdentifier : IEquatable<ISelectableItemIdentifier>, ISelectableItemIdentifier
    {
        private readonly Guid guid = Guid.Empty;

        public GuidSelectableItemIdentifier(Guid guid)
        {
            this.guid = guid;
        }

        public Guid Guid => guid;

        /// <summary>
        /// Null, or an identifier of another ISelectableItemIdentifier type, is never equal, even
        /// if it holds the same Guid.
        /// </summary>
        public bool Equals(ISelectableItemIdentifier other)
        {
            var g = other as GuidSelectableItemIdentifier;
            return g != null && g.Guid == Guid;
        }
    }
}
