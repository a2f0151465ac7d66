namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    public interface IStatisticsCollector
    {
        void StartCollect();

        bool IsCollectFinished();

        SPAUsageStatistics GetCollectedStatistics();

        void CancelCollect();
    }
}
