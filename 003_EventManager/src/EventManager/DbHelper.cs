using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using ELMLib.Configuration;
using ELMLib.Helpers;
using Microsoft.Win32;

namespace EventManager
{
    public class DbHelper
    {
        private readonly string m_profileName;
        private string m_connectionString;
        private int m_bulkCopyTimeout = 4000;
        private int m_batchSize = 900;
        private int m_deadLockErrorCount = 5;
        private bool m_deleteOldRecs;
        private int m_keepRecsDays = -1;
        private int m_StoreRecBlockSize = 50000;
        private SQLReportingSettings m_sqlSettings;

        /// <summary>
        ///     Gets the bulk copy timeout.
        /// </summary>
        /// <value>The bulk copy timeout.</value>
        public int BulkCopyTimeout
        {
            get { return m_batchSize; }
        }

        /// <summary>
        ///     Gets the batch size.
        /// </summary>
        /// <value>The batch size.</value>
        public int BatchSize
        {
            get { return m_bulkCopyTimeout; }
        }

        public int DeadLockErrorCount
        {
            get
            {
                return m_deadLockErrorCount;
            }
        }

        /// <summary>
        ///     Gets the connection string.
        /// </summary>
        /// <value>The connection string.</value>
        public string ConnectionString
        {
            get
            {
                return m_connectionString;
            }
        }

        /// <summary>
        ///     Gets or sets a value indicating whether to delete old records from the database.
        /// </summary>
        /// <value><c>true</c> if [delete old recs]; otherwise, <c>false</c>.</value>
        public bool DeleteOldRecs
        {
            get { return m_deleteOldRecs; }
            set { m_deleteOldRecs = value; }
        }

        /// <summary>
        ///     Gets or sets the days to keep records in database.
        /// </summary>
        /// <value>The keep rec days.</value>
        public int StoreRecDays
        {
            get
            {
                return m_keepRecsDays;
            }

            set
            {
                m_keepRecsDays = value;
            }
        }

        /// <summary>
        /// Gets or sets the store record block size.
        /// </summary>
        /// <value>The block size.</value>
        public int StoreRecBlockSize
        {
            get
            {
                return m_StoreRecBlockSize;
            }

            set
            {
                m_StoreRecBlockSize = value;
            }
        }

        public SQLReportingSettings SqlSettings
        {
            get
            {
                return m_sqlSettings;
            }
            set
            {
                m_sqlSettings = value;
            }
        }

        /// <summary>
        /// Construction reads the registry and may create or write values in it.
        /// </summary>
        public DbHelper(string profile, SQLReportingSettings sqlSettings)
        {
            m_profileName = profile;
            // The settings must be set before RefreshData, because CreateConnectionString reads
            // them and throws if they are null.
            m_sqlSettings = sqlSettings;
            RefreshData();
        }
        /// <summary>
        ///     Refreshes the data from the registry.
        /// </summary>
        public void RefreshData()
        {
            // The connection string is rebuilt only here, so assigning SqlSettings later does not
            // change ConnectionString until RefreshData runs again.
            m_connectionString = CreateConnectionString();
            // The bool is true only in a 64-bit process, so the registry location follows the
            // bitness of the running process.
            using (var key = RegistryHelper.GetOrCreateImporterSettingsRegistryKey(8 == IntPtr.Size, m_profileName))
            {
                // performance related registry settings
                m_batchSize = (int)key.GetValue(RegistryValues.BATCH_SIZE, 0);
                // A stored zero counts as missing. The default is written back so the next refresh
                // reads a real value, and negative values pass through unchanged. The (int) cast
                // throws if the stored value is not a 32-bit integer.
                if (0 == m_batchSize)
                {
                    Trace.TraceWarning(EncodedStringTable.GetString(-1020371720));

                    m_batchSize = 900;
                    key.SetValue(RegistryValues.BATCH_SIZE, m_batchSize);
                }

                // Same rule as the batch size: a zero or absent timeout is replaced by 4000 and
                // persisted.
                m_bulkCopyTimeout = (int)key.GetValue(RegistryValues.BULK_COPY_TIMEOUT, 0);
                if (0 == m_bulkCopyTimeout)
                {
                    Trace.TraceWarning(EncodedStringTable.GetString(-1020371837));

                    m_bulkCopyTimeout = 4000;
                    key.SetValue(RegistryValues.BULK_COPY_TIMEOUT, m_bulkCopyTimeout);
                }

                // Same rule: a zero or absent retry count becomes 5 and is persisted.
                m_deadLockErrorCount = (int)key.GetValue(RegistryValues.DEADLOCK_ERR_COUNT, 0);
                if (0 == m_deadLockErrorCount)
                {
                    Trace.TraceWarning(EncodedStringTable.GetString(-1020371696));

                    m_deadLockErrorCount = 5;
                    key.SetValue(RegistryValues.DEADLOCK_ERR_COUNT, m_deadLockErrorCount);
                }
            }

            using (RegistryKey key = RegistryHelper.GetDatabaseSettingsRegistryKey(8 == IntPtr.Size, m_profileName))
            {
                // When the database settings key is absent, the retention fields keep their
                // earlier values: the field initializers on first use, or whatever the previous
                // refresh set.
                if (null != key)
                {
                    // Absent values default to deleting enabled, 14 days kept and blocks of 50000
                    // records.
                    DeleteOldRecs = Convert.ToBoolean(key.GetValue(RegistryValues.DELETE_OLD_RECS, 1));
                    StoreRecDays = Convert.ToInt32(key.GetValue(RegistryValues.KEEP_EVENT_RECORDS_DAYS, 14));
                    StoreRecBlockSize = Convert.ToInt32(key.GetValue(RegistryValues.REG_KEY_STORE_REC_BLOCK_SIZE, 50000));
                }
            }
        }

        private string CreateConnectionString()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.IntegratedSecurity = m_sqlSettings.IsIntegratedSecurityEnabled;
            builder.UserID = m_sqlSettings.User;
            builder.Password = m_sqlSettings.Password;
            builder.DataSource = m_sqlSettings.SQLServer;
            builder.InitialCatalog = m_sqlSettings.DataBase;
            builder.ConnectTimeout = 60;
            builder.ApplicationName = ResourceStrings.GetString03();

            return builder.ConnectionString;
        }

        /// <summary>
        /// Shrink database to free space.
        /// </summary>
        public void ShrinkDb()
        {
            // A new connection string is built from the current SqlSettings rather than the cached
            // ConnectionString, so a replaced SqlSettings takes effect here without a refresh.
            using (SqlConnection con = new SqlConnection(CreateConnectionString()))
            {
                con.Open();
                using (SqlCommand cmd = new SqlCommand(Sql.DBCC_SHRINK_DATABASE, con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // 24 * 3600 = 86400 seconds, so the command may run for up to one day.
                    cmd.CommandTimeout = 24 * 3600; // operation might take quite some time!
                    cmd.ExecuteNonQuery();

                    Trace.TraceInformation(Strings.ShrinkDbCompleted);
                }
            }
        }

        /// <summary>
        ///     Deletes records older than StoreRecDays from database
        /// </summary>
        public void DeleteOldEvents()
        {
            //Do not delete old recs, if it is disabled or if the value is -1
            bool statement1 = (this.DeleteOldRecs) && !(this.StoreRecDays == -1);

            // -1 means keep records forever. Any other value, including 0, leads to a delete when
            // deleting is enabled.
            if (statement1)
            {
                using (SqlConnection con = new SqlConnection(CreateConnectionString()))
                {
                    con.Open();
                    using (SqlCommand cmd = new SqlCommand(Sql.USP_DELETE_EVENTRECORDS, con))
                    {
                        //Get the date where records older than this date can be deleted.
                        cmd.CommandType = CommandType.StoredProcedure;
                        // 2 * 24 * 3600 = 172800 seconds, or two days.
                        cmd.CommandTimeout = 2 * 24 * 3600; // "delete" operation might take quite some time!
                        cmd.Parameters.Add(new SqlParameter(ConstantStrings.BeginDatePrm, SqlDbType.DateTime));
                        SqlParameter returnValue = new SqlParameter(ConstantStrings.NumberRowsPrm, SqlDbType.Int);
                        // The procedure's return code is read back through this parameter and
                        // logged as the number of deleted rows.
                        returnValue.Direction = ParameterDirection.ReturnValue;
                        cmd.Parameters.Add(returnValue);
                        SqlParameter parameter = cmd.Parameters[ConstantStrings.BeginDatePrm];
                        // The cutoff is computed in local time and then converted to UTC. For
                        // example, with StoreRecDays = 14 at local noon on the 20th, the cutoff is
                        // local noon on the 6th, expressed in UTC. With 0, the cutoff is the
                        // current moment.
                        parameter.Value = DateTime.Now.AddDays(-1 * this.StoreRecDays).ToUniversalTime();

                        cmd.ExecuteNonQuery();

                        Trace.TraceInformation(Strings.RowsDeleted, returnValue.Value);
                    }
                }
            }
        }
    }
}
