/*
 * Contract to read, update and save usage statistics settings.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public interface IUsageStatisticsService
    {
        UsageStatistics Read();
        void Update(UsageStatistics usageStatistics);
        void Save();
    }
}
