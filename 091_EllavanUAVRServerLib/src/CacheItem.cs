namespace Ellavan.UAVR.ServerLib
{
    /// <summary>
    /// Cache Item
    /// </summary>
    /// <typeparam name="T">Value type</typeparam>
    public class CacheItem<T>
    {
        private T _value;
        private readonly IExpirationPolicy _expirationPolicy;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="value">Value</param>
        /// <param name="policy">Expiration policy</param>
        public CacheItem(T value, IExpirationPolicy policy)
        {
            Value = value;
            // The policy is not checked for null; IsExpired then throws NullReferenceException on
            // first use.
            _expirationPolicy = policy;
        }

        /// <summary>
        /// Plain value
        /// </summary>
        public T Value { get => _value; set => _value = value; }

        /// <summary>
        /// Item expiration status
        /// </summary>
        public bool IsExpired => _expirationPolicy.IsExpired;
    }
}
