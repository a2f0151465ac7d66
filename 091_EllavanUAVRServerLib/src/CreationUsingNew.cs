/*
 * Creation policy that builds each instance through the parameterless constructor.
 */
namespace Ellavan.UAVR.ServerLib
{
    public class CreationUsingNew<T> : ICreationPolicy<T> where T : new()
    {
        public T Create()
        {
            return new T();
        }
    }
}
