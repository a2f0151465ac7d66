/*
 * A plain holder for a retention switch, a day count and a block size, with no validation, so zero
 * or negative values are kept as given.
 */
namespace Ellavan.Spa.Core.Reports.Database
{
    public class RetentionSettings
    {
        bool retentionEnabled;
        int retentionDays;
        int blockSize;

        public bool RetentionEnabled
        {
            get { return retentionEnabled; }
            set { retentionEnabled = value; }
        }

        public int RetentionDays
        {
            get { return retentionDays; }
            set { retentionDays = value; }
        }

        public int BlockSize
        {
            get { return blockSize; }
            set { blockSize = value; }
        }
    }
}
