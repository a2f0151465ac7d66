/*
 * Repository settings with defaults: empty store paths, long-term archiving enabled with a period
 * of 24, and session retention of 60. The code gives no unit for either number.
 */
namespace Ellavan.Vma.Common.Configurations
{
    public class RepositoryConfiguration
    {
        public RepositoryConfiguration()
        {
            this.StoreDataPath = this.LongTermStoreDataPath = string.Empty;

            this.LongTermArchivingPeriodEnabled = true;
            this.LongTermArchivingPeriod = 24;

            this.SessionRetension = 60;
        }

        public string StoreDataPath { get; set; }

        public string LongTermStoreDataPath { get; set; }

        public bool LongTermArchivingPeriodEnabled { get; set; }

        public int LongTermArchivingPeriod { get; set; }

        public int SessionRetension { get; set; }
    }
}
