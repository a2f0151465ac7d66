/*
 * Two small creation policies: one builds each instance with the parameterless constructor, the
 * other hands its context to CreateStrategy.CreateNoCopy.
 */
namespace Ellavan.Spa.Common
{
    public class CreationUsingNew<T> : ICreationPolicy<T> where T : new()
    {
        public T Create()
        {
            return new T();
        }
    }

    public class CreationUsingCopyPolicy<T> : IContextCreationPolicy<T, T>
    {
        public T Create(T context)
        {
            return CreateStrategy.CreateNoCopy(context);
        }
    }
}
