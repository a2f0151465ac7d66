namespace Ellavan.Vma.Common
{
    /// <summary>
    /// Told the steps of a collection run for the usage statistics. Written from its callers
    /// (VI3EventsCollector; CrvmUsageStatistics implements it).
    /// </summary>
    public interface ICrvmActivitiesRecorder
    {
        void StartedEventCollecting();

        void FinishedEventCollecting(int numberOfEvents, int numberOfStoredEvents);
    }
}
