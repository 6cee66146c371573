/*
 * Pairs a VCOperationResultType with a value of any type, so that a method can report success,
 * cancellation or an error together with its payload. The struct is immutable once built. Two
 * results are equal when their result types match and their values are both null or equal by the
 * value's own Equals. The == and != operators and GetHashCode follow the same rule.
 */
namespace Devart.ReviewAssistant.VersionControl
{
    using System;

    /// <summary>
    /// Describes the result of an operation that can be cancelled by user.
    /// </summary>
    /// <typeparam name="TResultValue">The type of the additional result information, provided by the method.</typeparam>
    public struct VCOperationResult<TResultValue> : IEquatable<VCOperationResult<TResultValue>>
    {
        /// <summary>
        /// Holds the type of the operation result.
        /// </summary>
        private VCOperationResultType resultType;

        /// <summary>
        /// Holds the result returned by the method.
        /// </summary>
        private TResultValue value;

        /// <summary>
        /// Initializes a new instance of the <see cref="VCOperationResult{TResultValue}"/> class.
        /// </summary>
        /// <param name="resultType">
        /// A type of the operation result.
        /// </param>
        /// <param name="value">
        /// A result, that has been returned hy the method.
        /// </param>
        public VCOperationResult(VCOperationResultType resultType, TResultValue value)
        {
            // A default instance, built without this constructor, has ResultType Success, because
            // Success is the zero value, and holds the default of TResultValue.
            this.resultType = resultType;
            this.value = value;
        }

        /// <summary>
        /// Gets a type of the operation result.
        /// </summary>
        public VCOperationResultType ResultType
        {
            get
            {
                return this.resultType;
            }
        }

        /// <summary>
        /// Gets a result, that has been returned hy the method.
        /// </summary>
        public TResultValue Value
        {
            get
            {
                return this.value;
            }
        }

        /// <summary>
        /// Indicates whether two VCOperationResult objects are equal.
        /// </summary>
        /// <param name="left">A structure that contains the operation result and value to compare.</param>
        /// <param name="right">Another structure that contains the operation result and value to compare.</param>
        /// <returns>True if left and right are equal; otherwise, false.</returns>
        public static bool operator ==(VCOperationResult<TResultValue> left, VCOperationResult<TResultValue> right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Indicates whether two VCOperationResult structures are not equal.
        /// </summary>
        /// <param name="left">A structure that contains the operation result and value to compare.</param>
        /// <param name="right">Another structure that contains the operation result and value to compare.</param>
        /// <returns>True if left and right are not equal; otherwise, false.</returns>
        public static bool operator !=(VCOperationResult<TResultValue> left, VCOperationResult<TResultValue> right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="Object"/>, is equal to this structure.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare with this structure.</param>
        /// <returns>True if the specified <see cref="Object"/> is equal to this structure; otherwise, false.</returns>
        public override bool Equals(object obj)
        {
            // A boxed result with a different TResultValue, or any other object, compares unequal.
            return obj is VCOperationResult<TResultValue> && this.Equals((VCOperationResult<TResultValue>)obj);
        }

        /// <summary>
        /// Indicates the hash code of its specified value types.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code for this structure.</returns>
        public override int GetHashCode()
        {
            // Combines the two hashes with XOR and uses 0 for a null value, so with a null value
            // the hash is just that of the result type. Equal results hash alike as long as the
            // value's own GetHashCode agrees with its Equals.
            return this.resultType.GetHashCode() ^ (this.value != null ? this.value.GetHashCode() : 0);
        }

        /// <summary>
        /// Indicates whether the current VCOperationResult (<paramref name="other"/>) is equal to another VCOperationResult.
        /// </summary>
        /// <param name="other">An operation result to compare with this operation result.</param>
        /// <returns>True if the current VCOperationResult equals the other parameter; otherwise, false.</returns>
        public bool Equals(VCOperationResult<TResultValue> other)
        {
            if (this.resultType != other.resultType)
            {
                return false;
            }

            // Handles a null value first so that Equals is never called on null. For non-nullable
            // value types these null checks are always false, and only Equals decides.
            if (this.value == null)
            {
                return other.value == null;
            }

            // With a non-null value, the other side must also be non-null before the value's
            // Equals is asked.
            return other.value != null && this.value.Equals(other.value);
        }
    }
}
