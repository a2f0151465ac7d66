/*
 * An InstanceProvider that meets IRefreshableProvider with a Refresh that does nothing, so Get
 * always returns the original instance.
 */
namespace Ellavan.Spa.Common.Provider
{
    public class InstanceRefreshableProvider<T> : InstanceProvider<T>, IRefreshableProvider<T>
    {
        public InstanceRefreshableProvider(T instance)
            : base(instance)
        {
        }

        public void Refresh()
        {
            // Do nothing
        }
    }
}
