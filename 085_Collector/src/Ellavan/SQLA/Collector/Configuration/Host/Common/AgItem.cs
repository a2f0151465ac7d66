using System.Collections.Generic;

namespace Ellavan.SQLA.Collector.Configuration.Host.Common
{
    using System;

    /// <summary>
    /// Describes availability group item 
    /// </summary>
    [Serializable]
    public class AgItem : IItemLocation, IEquatable<AgItem>
    {
        public AgItem()
        {

        }

        /// <summary>
        /// Gets or sets item key
        /// </summary>
        public ItemKey ItemKey { get; set; }

        /// <summary>
        /// Gets or sets item path
        /// </summary>
        public string Path { get; set; }

        /// <summary>
        /// Gets or sets item AG identifier
        /// </summary>
        public string AgId { get; set; }

        /// <summary>
        /// Gets or sets item identifier
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// Gets or sets list of servers in AG
        /// </summary>
        public List<string> Servers { get; set; } = new List<string>();

        /// <inheritdoc />
        public override string ToString()
        {
            return $"ItemKey='{ItemKey}' AG Id='{AgId}', Path='{Path}', Item Id='{ItemId}', Servers='{string.Join(", ", Servers)}'";
        }

        /// <summary>
        /// Determines whether a specified AgItem is equal to the current Item Key
        /// </summary>
        /// <param name="other">
        /// AgItem object to compare to the current Item Key
        /// </param>
        public bool Equals(AgItem other)
        {
            // Items are equal only by ItemKey; Path, AgId, ItemId and Servers take no part in
            // equality.
            if (other == null)
            {
                return false;
            }

            // An item without a key is never equal to anything, not even itself through Equals,
            // although GetHashCode still returns 0 for it.
            if (ItemKey == null || other.ItemKey == null)
            {
                return false;
            }

            return ItemKey.Equals(other.ItemKey);
        }

        /// <summary>
        /// Determines whether a specified object is equal to the current object
        /// </summary>
        /// <param name="obj">
        /// The object to compare with the current object
        /// </param>
        public override bool Equals(object obj)
        {
            // A null or a value of another type gives false here.
            if (!(obj is AgItem))
            {
                return false;
            }

            return Equals((AgItem)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        public override int GetHashCode()
        {
            // Hashes the key alone so that it agrees with Equals.
            return ItemKey?.GetHashCode() ?? 0;
        }

        /// <summary>
        /// Equality operator
        /// </summary>
        /// <param name="left">
        /// AgItem object to compare (left member)
        /// </param>
        /// <param name="right">
        /// AgItem object to compare (right member)
        /// </param>
        public static bool operator ==(AgItem left, AgItem right)
        {
            // Casting to object avoids recursing into this operator; two nulls compare equal, one
            // null compares unequal.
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
        /// AgItem object to compare (left member)
        /// </param>
        /// <param name="right">
        /// AgItem object to compare (right member)
        /// </param>
        public static bool operator !=(AgItem left, AgItem right)
        {
            return !(left == right);
        }
    }
}
