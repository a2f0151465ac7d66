/*
 * Reads two counts through a private connection pool and compares their ratio against a threshold.
 * When the ratio reaches the threshold it runs a third command and reports true.
 */
namespace FSCRLib.SQLiteWrappers
{
    internal class VacuumCleaner
    {
        internal const string PragmaPageSize = "PRAGMA page_size";
        internal const string PragmaPageCount = "PRAGMA page_count";
        private DbConnectionSettings settings;

        public VacuumCleaner(DbConnectionSettings connectionSettings)
        {
            settings = connectionSettings.Clone();
            settings.SetPragma(v.mv(912388452), v.mv(912388375));
        }

        public bool Clean(double threshold)
        {
            ConnectionPool2 pool = new ConnectionPool2(settings);
            try
            {
                long totalCount = (long)pool.GetSqlCommand(v.mv(912390905)).ExecuteScalar();
                long partCount = (long)pool.GetSqlCommand(v.mv(912330624)).ExecuteScalar();
                // Example: counts of 1000 and 250 with a threshold of 0.25 give exactly 0.25,
                // which meets it, so the third command runs. A first count of 0 gives infinity or
                // NaN instead of an exception.
                if ((double)partCount / totalCount >= threshold)
                {
                    pool.GetSqlCommand(v.mv(912330660)).ExecuteNonQuery();
                    return true;
                }

                return false;
            }
            finally
            {
                ((System.IDisposable)pool).Dispose();
            }
        }
    }
}
