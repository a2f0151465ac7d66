namespace Ellavan.ALE.Infrastructure.API.Remoting
{
    /// <summary>
    /// Reads components on the local machine.
    /// </summary>
    public interface ILocalComponentReader<T>
    {
        /// <summary>
        /// Reads local components.
        /// </summary>
        /// <returns>Array of objects.</returns>
        T[] GetComponents();
    }
}
