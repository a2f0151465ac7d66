/*
 * Reads the Security event log's retention and auto-archive values from the HKLM registry of the
 * given file system, and reports a bad retention through ICelerraSettingsHandler. Registry errors
 * in CheckSettings go to the handler and are not rethrown. The static helpers open the same key to
 * read the log file path and to test whether an auto-archive value is present, and they let errors
 * propagate.
 */
using System;
using Microsoft.Win32;

using FSCRLib.AuditConfigurator.RegistryWrapper;
using LocalPolicyEditor;

namespace FSCRLib.AuditConfigurator.Celerra
{
    class CelerraSettingsConfigurator : EventLogSettings
    {
        string _fsId;

        public CelerraSettingsConfigurator(string fsId)
        {
            _fsId = fsId;
        }

        private bool CheckRetention(string keyPath, out bool autoArchiving, out uint retention, out bool allowOverWrite)
        {
            uint actualRetention = 0;
            bool autoArchiveValue = false;
            using (RegistryKey regKey = RegistryHelper.OpenHklmSubkey(_fsId, keyPath, Regsam.KeyExecute))
            {
                // The auto-archive value is read only when it exists, which is the same test
                // IsArchivingAutomantic makes. A value of a non-DWORD kind leaves auto-archive
                // false.
                autoArchiving = IsArchivingAutomantic(regKey);
                if (autoArchiving)
                {
                    if (RegistryHelper.ValueExists(regKey, EventlogAutoArchiveSetting))
                    {
                        RegistryValueKind valueKind;
                        object regValue = RegistryHelper.GetValue(regKey, EventlogAutoArchiveSetting, out valueKind);
                        if (valueKind == RegistryValueKind.DWord)
                            autoArchiveValue = ((int)regValue != 0);
                    }
                    // else considered that autoArchive == false due to default value in eventlog
                }

                if (RegistryHelper.ValueExists(regKey, EventlogRetentionSetting))
                {
                    RegistryValueKind valueKind;
                    object regValue = RegistryHelper.GetValue(regKey, EventlogRetentionSetting, out valueKind);
                    // The DWORD arrives as an int. Casting through int to uint keeps the bits, so
                    // -1 becomes uint.MaxValue.
                    if (valueKind == RegistryValueKind.DWord)
                        actualRetention = (uint)(int)regValue;
                }

                retention = actualRetention;
                allowOverWrite = autoArchiveValue;
                // Retention passes when it is 0, or when it is uint.MaxValue and auto-archive is
                // non-zero. Example: 604800 fails, and uint.MaxValue with auto-archive 0 also
                // fails.
                return (actualRetention == 0 || (actualRetention == uint.MaxValue &&
                        autoArchiveValue == true));
            }
        }

        static bool IsArchivingAutomantic(RegistryKey regKey)
        {
            RegistryKey regKey2 = regKey;
            return RegistryHelper.ValueExists(regKey2, EventlogAutoArchiveSetting);
        }

        public void CheckSettings(ICelerraSettingsHandler handler)
        {
            System.Exception ex = null;
            string securityLogKeyName = GetLogRegistryKeyName(FSCRLib.Properties.Resources.EventLogName_Security, LogType.Classic);
            try
            {
                bool autoArchiving;
                uint actualRetention;
                bool allowOverWrite;
                if (!CheckRetention(securityLogKeyName, out autoArchiving, out actualRetention, out allowOverWrite))
                {
                    handler.OnInvalidRetention(autoArchiving, actualRetention, allowOverWrite);
                }
            }
            catch (System.Exception exception)
            {
                ex = exception;
                handler.OnCheckRetentionError(securityLogKeyName, ex);
            }
        }

        public static string ReadSecurityLogPath(string fsId)
        {
            string result;
            string securityLogKeyName = GetLogRegistryKeyName(FSCRLib.Properties.Resources.EventLogName_Security, LogType.Classic);
            using (RegistryKey regKey = RegistryHelper.OpenHklmSubkey(fsId, securityLogKeyName, Regsam.KeyExecute))
            {
                {
                    // A missing "File" value leaves the result null; a value that is not a string
                    // makes the cast throw.
                    string logFilePath = (string)regKey.GetValue("File");

                    result = logFilePath;
                }
            }
            return result;
        }

        public static bool DetectVnx(string fsId)
        {
            bool result;
            string securityLogKeyName = GetLogRegistryKeyName(FSCRLib.Properties.Resources.EventLogName_Security, LogType.Classic);
            using (RegistryKey regKey = RegistryHelper.OpenHklmSubkey(fsId, securityLogKeyName, Regsam.KeyExecute))
            {
                // True whenever the auto-archive value exists under the Security log key, whatever
                // its content.
                result = IsArchivingAutomantic(regKey);
            }
            return result;
        }
    }
}
