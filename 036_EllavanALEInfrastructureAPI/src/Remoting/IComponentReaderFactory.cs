/*
 * Creates local component readers, optionally passing one argument, and gives them back through
 * Release when they are done.
 */
using Ellavan.ALE.Infrastructure.API.Services;

namespace Ellavan.ALE.Infrastructure.API.Remoting
{
    public interface IComponentReaderFactory : IReleasableFactory
    {
        ILocalComponentReader<T> Create<T>();

        ILocalComponentReader<T> Create<T, TArg>(TArg data);
    }
}
