/*
 * Returns the one instance given to the constructor on every Get call, including null.
 */
namespace Ellavan.Spa.Common.Provider
{
    public class InstanceProvider<T> : IProvider<T>
    {
        private readonly T instance;

        public InstanceProvider(T instance)
        {
            this.instance = instance;
        }

        public T Get()
        {
            return this.instance;
        }
    }
}
