/*
 * Holds an instance made by a creation policy. Get returns the default value of T until Refresh
 * first runs, and each Refresh replaces the held instance with a newly created one.
 */
namespace Ellavan.Spa.Common.Provider
{
    public class CreationPolicyRefreshableProvider<T> : IRefreshableProvider<T>
    {
        private readonly ICreationPolicy<T> creationPolicy;
        private T instance;

        public CreationPolicyRefreshableProvider(ICreationPolicy<T> creationPolicy)
        {
            this.creationPolicy = Throw.IfNullElseReturn(creationPolicy, "creationPolicy");
        }

        public T Get()
        {
            return this.instance;
        }

        public void Refresh()
        {
            this.instance = this.creationPolicy.Create();
        }
    }
}
