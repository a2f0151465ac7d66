namespace Ellavan.Spa.Core.Audit.Snapshot
{
    /// <summary>
    /// Receives the compare errors of every kind of snapshot item; SnapshotChangesBuilder hands it
    /// on to the farm, server, web application and site change builders.
    /// </summary>
    public interface ICompareSnapshotItemErrorHandler : ICompareFarmItemErrorHandler, ICompareServerItemErrorHandler, ICompareWebApplicationErrorHandler, ICompareSiteItemErrorHandler
    {
    }
}
