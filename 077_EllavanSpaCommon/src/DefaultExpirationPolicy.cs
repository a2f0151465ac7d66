/*
 * Expiration policies with a fixed answer chosen at construction: IsExpired always returns that
 * value, the two subclasses fix it to true or false, and the factory hands out a new policy with
 * its stored value on each Create.
 */
namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Provides a default expiration policy
    /// </summary>
    public class DefaultExpirationPolicy : IExpirationPolicy
    {
        private readonly bool value;

        public DefaultExpirationPolicy(bool value)
        {
            this.value = value;
        }

        public bool IsExpired
        {
            get
            {
                return value;
            }
        }
    }

    public class DefaultExpirationPolicyFactory : ICreationPolicy<IExpirationPolicy>
    {
        private readonly bool value;

        public DefaultExpirationPolicyFactory(bool value)
        {
            this.value = value;
        }

        public IExpirationPolicy Create()
        {
            return new DefaultExpirationPolicy(value);
        }
    }
    /// <summary>
    /// Always reports expired, so anything guarded by it is treated as stale on every check.
    /// </summary>
    public class AlwaysExpirationPolicy : DefaultExpirationPolicy
    {
        public AlwaysExpirationPolicy()
            : base(true)
        {
        }
    }

    public class NoExpirationPolicy : DefaultExpirationPolicy
    {
        public NoExpirationPolicy()
            : base(false)
        {
        }
    }
}
