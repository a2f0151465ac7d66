namespace Ellavan.ALE.Infrastructure.API.Services
{
    /// <summary>
    /// Defines interface for releasable component factories
    /// </summary>
    public interface IReleasableFactory
    {
        /// <summary>
        /// Releases specified object.
        /// </summary>
        /// <param name="objectForRelease">Specified object for release.</param>
        void Release(object objectForRelease);
    }
}
