namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Represents a cache item which is stored as an auto-expirable <see cref="System.String"/> and its value.
    /// </summary>
    public class CacheItem<T>
    {
        /// <summary>
        /// Expiry is decided only by this policy; the item never checks time itself.
        /// </summary>
        private readonly IExpirationPolicy policy;


        /// <summary>
        /// Initializes a new instance of the <see cref="CacheItem{T}"/> class.
        /// </summary>
        /// <param name="value">The value of the item.</param>
        /// <param name="policy">The policy to determine that an item expired.</param>
        public CacheItem(T value, IExpirationPolicy policy)
        {
            Value = value;
            this.policy = policy;
        }


        /// <summary>
        /// Gets or sets the value of the cache item.
        /// </summary>
        /// <value>The value of the cached object.</value>
        public T Value { get; set; }
        
        
        /// <summary>
        /// Gets a value indicating whether this cache item is expired.
        /// </summary>
        /// <value><c>true</c> if this cache item is expired; otherwise, <c>false</c>.</value>
        public bool IsExpired
        {
            get
            {
                return policy.IsExpired;
            }
        }
    }
}
