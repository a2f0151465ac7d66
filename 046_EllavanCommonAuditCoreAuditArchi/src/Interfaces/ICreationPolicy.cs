namespace Ellavan.Common.AuditCore.AuditArchive.Interfaces
{
    /// <summary>
    /// Encapsulates a type creation policy.
    /// </summary>
    /// <typeparam name="T">Type to create</typeparam>
    public interface ICreationPolicy<out T>
    {
        /// <summary>
        /// Creates instance of <typeparamref name="T"/>
        /// </summary>
        /// <returns><typeparamref name="T"/> instance</returns>
        T Create();
    }
}
