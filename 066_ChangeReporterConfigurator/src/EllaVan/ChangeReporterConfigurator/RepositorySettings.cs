/*
 * Repository settings with defaults set at construction: an empty data path, long-term archiving
 * on with a period of 24, and session retention of 60.
 */
namespace EllaVan.ChangeReporterConfigurator
{
    public class RepositorySettings
    {
        public string StoreDataPath { get; set; } = string.Empty;
        public bool LongTermArchivingPeriodEnabled { get; set; } = true;
        public int LongTermArchivingPeriod { get; set; } = 24;
        public int SessionRetension { get; set; } = 60;
    }
}
