/*
 * Supplies the pause TimeoutOpenSqlConnection waits between connection retries, read from the
 * registry with a default of 10000.
 */
using PrivaLio;
using System;
using System.Diagnostics;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public class TimeoutSqlConnectionRegistryReader
    {
        private int _defaultConnectionTimeout = 10000; // 10s

        public TimeoutSqlConnectionRegistryReader()
        {
        }

        public int ConnectionTimeout
        {
            get
            {
                // Reads the same 'ConnectionTimeout' value under the same key as
                // TimeoutRegistryReader, so one stored number feeds both readers. Each falls back
                // to its own default: 10000 here and 600 there.
                object connectionTimeout = GetSqlConnectionRegistrySetting("ConnectionTimeout");
                return ParseConnectionTimeout(connectionTimeout, _defaultConnectionTimeout);
            }
        }

        /// <summary>
        /// A missing value keeps the default, and unparsable text gives 0, which makes
        /// TimeoutOpenSqlConnection retry without sleeping.
        /// </summary>
        private int ParseConnectionTimeout(object registryEntry, int defaultValue)
        {
            int result = defaultValue;
            if (registryEntry != null)
            {
                try
                {
                    Int32.TryParse(registryEntry.ToString(), out result);
                }
                catch (Exception e)
                {
                    Trace.TraceWarning("Exception while trying to parse registry SQL connection setting value [{0}]", e.ToString());
                }
            }
            return result;
        }

        private object GetSqlConnectionRegistrySetting(string settingName)
        {
            return DB_Utils.GetRegistryDBSetting("System\\CurrentControlSet\\Services\\Ellavan Auditor\\State In Time", "ExecutablePath", settingName);
        }
    }
}
