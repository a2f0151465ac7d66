/*
 * Reads the ConnectionTimeout value from the same registry DB settings as TimeoutRegistryReader,
 * but with its own default of 10000. TimeoutOpenSqlConnection uses the result as the pause in
 * milliseconds between open attempts.
 */
using System;
using PrivaLio;
using System.Diagnostics;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class TimeoutSqlConnectionRegistryReader
    {
        //default vaues
        private int DefConnectionTimeout = 10000;

        public TimeoutSqlConnectionRegistryReader()
        {
        }

        public int ConnectionTimeout
        {
            get
            {
                object retValue = GetRegistryDBSettingValue("ConnectionTimeout");
                return StripValue(retValue, DefConnectionTimeout);
            }
        }

        /// <summary>
        /// A missing value yields 10000. A value that is present but non-numeric yields 0, since
        /// TryParse writes 0 on failure, and that turns the pause off.
        /// </summary>
        private int StripValue(object value, int defaultValue)
        {
            int retValue = defaultValue;

            if (value != null)
            {
                try
                {
                    Int32.TryParse(value.ToString(), out retValue);
                }
                catch (Exception ex)
                {
                    Trace.TraceWarning("Error while getting timeout values. Message:{0}", ex.ToString());
                }
            }
            return retValue;
        }

        private object GetRegistryDBSettingValue(string valueName)
        {
            return DB_Utils.GetRegistryDBSetting("Software\\EllaVan Corp\\Domain Security Suite\\Db", "DbSettings", valueName);
        }

    }
}
