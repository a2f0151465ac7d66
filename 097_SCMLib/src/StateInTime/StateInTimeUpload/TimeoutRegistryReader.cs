/*
 * Supplies connection and operation timeouts for the upload from registry values, falling back to
 * built-in defaults. Each property get reads the registry again, so a changed value is seen on the
 * next read without any reload.
 */
using PrivaLio;
using System;
using System.Diagnostics;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public class TimeoutRegistryReader : IDatabaseTimeout
    {
        private int _defaultConnectionTimeout = 600; // 10m
        private int _defaultOperationTimeout = 1800; // 30min

        public TimeoutRegistryReader()
        {
        }

        public int ConnectionTimeout
        {
            get
            {
                object connectionTimeout = GetStateInTimeRegistrySetting("ConnectionTimeout");
                return ParseDatabaseTimeout(connectionTimeout, _defaultConnectionTimeout);
            }
        }

        public int OperationTimeout
        {
            get
            {
                object operationTimeout = GetStateInTimeRegistrySetting("OperationTimeout");
                return ParseDatabaseTimeout(operationTimeout, _defaultOperationTimeout);
            }
        }

        /// <summary>
        /// A null entry keeps the default. A value that is present but does not parse gives 0,
        /// because TryParse writes 0 to result on failure. For example, '900' gives 900, a missing
        /// value gives the default, and 'abc' gives 0.
        /// </summary>
        private int ParseDatabaseTimeout(object registryEntry, int defaultValue)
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
                    Trace.TraceWarning("Exception while trying to parse registry database setting value [{0}]", e.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Reads the named value under the same key path that TimeoutSqlConnectionRegistryReader
        /// uses.
        /// </summary>
        private object GetStateInTimeRegistrySetting(string settingName)
        {
            return DB_Utils.GetRegistryDBSetting("System\\CurrentControlSet\\Services\\Ellavan Auditor\\State In Time", "ExecutablePath", settingName);
        }
    }
}
