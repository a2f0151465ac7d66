using System;

namespace Ellavan.SQLA.Collector.Configuration.Host.Common
{
    /// <summary>
    /// Specifies item key (Monitored Object ID and item value)
    /// </summary>
    [Serializable]
    public class ItemKey : IEquatable<ItemKey>
    {
        /// <summary>
        /// Gets or sets monitored object identifier
        /// </summary>
        public string MoId { get; set; }

        /// <summary>
        /// Gets or sets item value
        /// </summary>
        public string ItemValue { get; set; }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"MoId='{MoId}', ItemValue='{ItemValue}'";
        }

        /// <summary>
        /// Determines whether a specified ItemKey is equal to the current Item Key
        /// </summary>
        /// <param name="other">
        /// ItemKey object to compare to the current Item Key
        /// </param>
        public bool Equals(ItemKey other)
        {
            if (other == null)
            {
                return false;
            }
            // MoId is compared ordinally and case-sensitively, while ItemValue ignores case, so
            // "abc" and "ABC" under the same MoId are the same key.
            return string.Equals(MoId, other.MoId) && string.Equals(ItemValue, other.ItemValue, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Determines whether a specified object is equal to the current object
        /// </summary>
        /// <param name="obj">
        /// The object to compare with the current object
        /// </param> 
        public override bool Equals(object obj)
        {
            if (!(obj is ItemKey))
            {
                return false;
            }
            return Equals((ItemKey)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals so that keys differing only in
            // ItemValue case hash alike.
            int valueHash = ItemValue == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(ItemValue);
            // XOR of the two hashes; a null part contributes 0.
            return (MoId?.GetHashCode() ?? 0) ^ valueHash;
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="left">
        /// ItemKey object to compare (left member)
        /// </param>
        /// <param name="right">
        /// ItemKey object to compare (right member)
        /// </param>
        public static bool operator ==(ItemKey left, ItemKey right)
        {
            // The object casts keep this null check from calling the operator again.
            if ((object)left == null || (object)right == null)
            {
                return object.Equals(left, right);
            }

            return left.Equals(right);
        }

        /// <summary>
        /// Inequality operator
        /// </summary>
        /// <param name="left">
        /// ItemKey object to compare (left member)
        /// </param>
        /// <param name="right">
        /// ItemKey object to compare (right member)
        /// </param>
        public static bool operator !=(ItemKey left, ItemKey right)
        {
            return !(left == right);
        }
    }
}
