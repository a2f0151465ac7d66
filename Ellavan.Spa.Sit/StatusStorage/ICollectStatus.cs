namespace Ellavan.Spa.Sit.StatusStorage
{
    /// <summary>
    /// The state-in-time collection's status: its warnings and failure go to the health log, and
    /// the run's worst level is kept in the status file.
    /// </summary>
    public interface ICollectStatus
    {
        void NotifyCollectionStarted();

        void NotifyCollectFinished();

        void AddCollectWarning(string warning);

        void AddCollectFailed(string error);
    }
}
