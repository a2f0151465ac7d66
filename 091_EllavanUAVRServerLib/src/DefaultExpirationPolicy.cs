/*
 * Expiration policy whose answer is fixed at construction: IsExpired always returns the
 * constructor's value.
 */
namespace Ellavan.UAVR.ServerLib
{
    public class DefaultExpirationPolicy : IExpirationPolicy
    {
        private readonly bool isExpired;

        public DefaultExpirationPolicy(bool value)
        {
            isExpired = value;
        }

        public bool IsExpired => isExpired;
    }
}
