/*
 * Creation policy producing DefaultExpirationPolicy instances; every created policy reports the
 * same fixed expired flag given to this factory's constructor.
 */
namespace Ellavan.UAVR.ServerLib
{
    public class DefaultExpirationPolicyFactory : ICreationPolicy<IExpirationPolicy>
    {
        private readonly bool isExpired;

        public DefaultExpirationPolicyFactory(bool value)
        {
            isExpired = value;
        }

        public IExpirationPolicy Create()
        {
            var returnValue = new DefaultExpirationPolicy(isExpired);
            return returnValue;
        }
    }
}
