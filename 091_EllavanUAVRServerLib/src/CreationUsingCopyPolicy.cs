/*
 * Context creation policy that hands back the given context itself, making no copy.
 */
namespace Ellavan.UAVR.ServerLib
{
    public class CreationUsingCopyPolicy<T> : IContextCreationPolicy<T, T>
    {
        public T Create(T context)
        {
            var returnValue = CreateStrategy.CreateNoCopy(context);
            return returnValue;
        }
    }
}
