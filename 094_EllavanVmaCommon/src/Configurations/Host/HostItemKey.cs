/*
 * Identifies a host item by container id and item value, both compared ordinally ignoring case.
 * ItemId is carried and copied but takes no part in equality or hashing, so two keys differing
 * only in ItemId are equal.
 */
namespace Ellavan.Vma.Common.Configurations.Host
{
    using System;

    public class HostItemKey : IEquatable<HostItemKey>
    {
        public HostItemKey()
        {
        }

        /// <summary>
        /// Copies all three values, including ItemId; a null other throws NullReferenceException.
        /// </summary>
        public HostItemKey(HostItemKey other)
        {
            ContainerId = other.ContainerId;
            ItemValue = other.ItemValue;
            ItemId = other.ItemId;
        }

        #region Public Properties

        /// <summary>
        ///     Gets or sets the container identifier.
        /// </summary>
        public string ContainerId { get; set; }

        /// <summary>
        ///     Gets or sets the item value.
        /// </summary>
        public string ItemValue { get; set; }

        /// <summary>
        ///     Gets or sets the item id.
        /// </summary>
        public string ItemId { get; set; }

        #endregion

        #region Public Methods and Operators

        public bool Equals(HostItemKey other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return string.Equals(this.ContainerId, other.ContainerId, StringComparison.OrdinalIgnoreCase)
                   && string.Equals(this.ItemValue, other.ItemValue, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // An exact type check, so an instance of a derived type never equals a plain
            // HostItemKey.
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((HostItemKey)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Uses the same case-insensitive comparer as Equals, so "Abc" and "ABC" hash
                // alike. A null part counts as 0. The container hash is multiplied by 397 and
                // XORed with the value hash, and unchecked lets the multiplication wrap on
                // overflow.
                return ((this.ContainerId != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.ContainerId) : 0)
                        * 397) ^ (this.ItemValue != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.ItemValue) : 0);
            }
        }

        #endregion
    }
}
