/*
 * Supplies connection and operation timeouts read from a registry DB settings value on every
 * property access, falling back to 600 and 1800 when the value is absent.
 */
using System;
using PrivaLio;
using System.Diagnostics;

namespace sessioninterfaces.SRSConfigurationReporting.TemeoutManagement
{
    public class TimeoutRegistryReader : IDatabaseTimeout
    {
        //default vaues
        private int DefConnectionTimeout = 10*60; 
        /// <summary>
        /// 1800; DatabaseToolsFactory passes OperationTimeout on as the bulk copy timeout, which
        /// SqlBulkCopy reads in seconds, so this is 30 minutes.
        /// </summary>
        private int DefOperationTimeout = 30*60;

        public TimeoutRegistryReader()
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

        public int OperationTimeout
        {
            get
            {
                object retValue = GetRegistryDBSettingValue("OperationTimeout");
                return StripValue(retValue, DefOperationTimeout);
            }
        }

        /// <summary>
        /// A null value keeps the default. A value that fails to parse gives 0, because TryParse
        /// overwrites retValue with 0 on failure.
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
                catch(Exception ex)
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
