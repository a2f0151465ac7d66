/*
 * Maps event log names to registry keys, then writes and verifies the maximum size, retention and
 * enabled state of those logs in a given file system's HKLM hive. The base class builds the key
 * path as either a classic event log path or an ETW channel path. The Set methods write exactly
 * the values that the private Check methods accept. CheckEventLogPolicy runs the size check, the
 * retention check and, for ETW logs only, the state check on every log. It reports failures and
 * exceptions to an IEventlogSettingsHandler and returns whether every check passed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

using FSCRLib.AuditConfigurator.RegistryWrapper;

namespace FSCRLib.AuditConfigurator
{
    partial class EventLogSettings
    {
        public const string LegacyEventlogsKey = @"SYSTEM\CurrentControlSet\services\eventlog";
        public const string EtwEventLogsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WINEVT\Channels";

        protected static string GetLogRegistryKeyName(string logName, LogType logType)
        {
            // Example: a Classic log named Application maps to
            // SYSTEM\CurrentControlSet\services\eventlog\Application; any other LogType uses the
            // channels key instead.
            string result = ((logType == LogType.Classic)? LegacyEventlogsKey : EtwEventLogsKey) + @"\" + logName;
            return result;
        }
    }

    class EventLogSettingsConfigurator : EventLogSettings
    {
        string _fsId;

        public EventLogSettingsConfigurator(string fsId)
        {
            _fsId = fsId;
        }
        public void SetEventLogSizeOk(LogInfo logInfo, ulong expectedSize)
        {
            string keyPath = GetLogRegistryKeyName(logInfo.LogName, logInfo.LogType);
            SetEventLogSizeOk(keyPath, expectedSize);
        }

        private void SetEventLogSizeOk(string keyPath, ulong expectedSize)
        {
            // The write access mask passes through Force64BitKey along with the key path before
            // the key is opened.
            using (RegistryKey regKey = RegistryHelper.OpenHklmSubkey(_fsId, keyPath, RegistryHelper.Force64BitKey(keyPath, Regsam.KeyWrite)))
            {
                // Splits the 64-bit size into two DWORDs. Example: 5 GiB is 0x140000000, giving
                // low 0x40000000 and high 1. A low half of 0x80000000 or more becomes a negative
                // int, but the stored bits stay the same.
                int expectedSizeLow = (int)(expectedSize & 0xFFFFFFFF);
                int expectedSizeHigh = (int)(expectedSize >> 32);

                regKey.SetValue(EventlogMaxSizeSetting, expectedSizeLow, RegistryValueKind.DWord);
                // The high half is written when it is non-zero, or when a high value already
                // exists, so an old one is overwritten with 0. Otherwise only the low value is
                // written.
                if ((expectedSizeHigh != 0) || RegistryHelper.ValueExists(regKey, EventlogMaxSizeHighSetting))
                    regKey.SetValue(EventlogMaxSizeHighSetting, expectedSizeHigh, RegistryValueKind.DWord);
            }
        }

        public void SetEventLogRetentionOk(LogInfo logInfo)
        {
            string keyPath = GetLogRegistryKeyName(logInfo.LogName, logInfo.LogType);
            SetEventLogRetentionOk(keyPath);
        }

        private void SetEventLogRetentionOk(string keyPath)
        {
            using (RegistryKey regKey = RegistryHelper.OpenHklmSubkey(_fsId, keyPath, RegistryHelper.Force64BitKey(keyPath, Regsam.KeyWrite)))
            {
                // 0 is a retention value that CheckRetention accepts.
                regKey.SetValue(EventlogRetentionSetting, (int)(0), RegistryValueKind.DWord);
            }
        }

        public void SetEventLogStateOk(LogInfo logInfo)
        {
            string keyPath = GetLogRegistryKeyName(logInfo.LogName, logInfo.LogType);
            SetEventLogStateOk(keyPath);
        }

        private void SetEventLogStateOk(string keyPath)
        {
            using (RegistryKey regKey = RegistryHelper.OpenHklmSubkey(_fsId, keyPath, RegistryHelper.Force64BitKey(keyPath, Regsam.KeyWrite)))
            {
                // CheckState reads 1 back as enabled.
                regKey.SetValue(EventlogStateSetting, (int)(1), RegistryValueKind.DWord);
            }
        }

        private bool CheckSize(string keyPath, ulong expectedSize, out ulong logSize)
        {
            ulong actualSize = 0;
            using (RegistryKey regKey = RegistryHelper.OpenHklmSubkey(_fsId, keyPath, RegistryHelper.Force64BitKey(keyPath, Regsam.KeyExecute)))
            {
                // A missing or non-DWORD value counts as 0, so any expected size above 0 then
                // fails.
                if (RegistryHelper.ValueExists(regKey, EventlogMaxSizeSetting))
                {
                    RegistryValueKind valueKind;
                    object regValue = RegistryHelper.GetValue(regKey, EventlogMaxSizeSetting, out valueKind);
                    if(valueKind == RegistryValueKind.DWord)
                        actualSize = (uint)(int)  regValue;
                }

                if (RegistryHelper.ValueExists(regKey, EventlogMaxSizeHighSetting))
                {
                    RegistryValueKind valueKind;
                    object regValue = RegistryHelper.GetValue(regKey, EventlogMaxSizeHighSetting, out valueKind);
                    // Rebuilds the high half. Going through uint avoids sign extension. Example:
                    // low 0x40000000 with high 1 gives 5 GiB.
                    if (valueKind == RegistryValueKind.DWord)
                        actualSize += ((ulong)(uint)(int)regValue) << 32;
                }

                logSize = actualSize;
                // A size equal to or above the expected size passes.
                return actualSize >= expectedSize;
            }
        }

        private bool CheckRetention(string keyPath, out bool autoArchiving, out uint retention)
        {
            uint actualRetention = 0;
            bool autoArchiveValue = false;
            using (RegistryKey regKey = RegistryHelper.OpenHklmSubkey(_fsId, keyPath, RegistryHelper.Force64BitKey(keyPath, Regsam.KeyExecute)))
            {
                // Here the auto-archive value is read whenever it exists, with no separate gate.
                if (RegistryHelper.ValueExists(regKey, EventlogAutoArchiveSetting))
                {
                    RegistryValueKind valueKind;
                    object regValue = RegistryHelper.GetValue(regKey, EventlogAutoArchiveSetting, out valueKind);
                    if (valueKind == RegistryValueKind.DWord)
                        autoArchiveValue = ((int)regValue != 0);
                }
                // else considered that autoArchive == false due to default value in eventlog

                if (RegistryHelper.ValueExists(regKey, EventlogRetentionSetting))
                {
                    RegistryValueKind valueKind;
                    object regValue = RegistryHelper.GetValue(regKey, EventlogRetentionSetting, out valueKind);
                    if (valueKind == RegistryValueKind.DWord)
                        actualRetention = (uint)(int)regValue;
                }

                autoArchiving = autoArchiveValue;
                retention = actualRetention;
                // Accepts 0, or uint.MaxValue with auto-archive on; the raw values go out to the
                // handler in both cases.
                return (actualRetention == 0 || (actualRetention == uint.MaxValue &&
                        autoArchiveValue == true));
            }
        }

        private bool CheckState(string keyPath)
        {
            bool eventLogState = false;
            using (RegistryKey regKey = RegistryHelper.OpenHklmSubkey(_fsId, keyPath, RegistryHelper.Force64BitKey(keyPath, Regsam.KeyExecute)))
            {
                // A missing or non-DWORD state value counts as disabled.
                if (RegistryHelper.ValueExists(regKey, EventlogStateSetting))
                {
                    RegistryValueKind valueKind;
                    object regValue = RegistryHelper.GetValue(regKey, EventlogStateSetting, out valueKind);
                    if (valueKind == RegistryValueKind.DWord)
                        eventLogState = (int)regValue != 0;
                }

                return eventLogState;
            }
        }

        public bool CheckEventLogPolicy(ICollection<LogInfo> logInfos, IEventlogSettingsHandler handler)
        {
            // Turns false only when a check returns false. An exception goes to the handler's
            // error callback and leaves the result unchanged.
            bool result = true;
            foreach (LogInfo logInfo in logInfos)
            {
                string regPath = GetLogRegistryKeyName(logInfo.LogName, logInfo.LogType);

                // retSetting is reset to true before each check. An exception leaves it true, so a
                // failed read never also triggers the invalid callback; the loop then goes on to
                // the next check and the next log.
                bool retSetting = true;
                ulong logSize = 0;
                try
                {
                    retSetting = CheckSize(regPath, logInfo.Size, out logSize);
                }
                catch (System.Exception ex)
                {
                    handler.OnCheckSizeError(logInfo, ex);
                }

                if (!retSetting)
                {
                    handler.OnInvalidSize(logInfo, logSize);
                    result = false;
                }


                retSetting = true;
                uint actualRetention = 0;
                bool autoArchiving = false;
                try
                {
                    retSetting = CheckRetention(regPath, out autoArchiving, out actualRetention);
                }
                catch (System.Exception ex)
                {
                    handler.OnCheckRetentionError(logInfo, ex);
                }

                if (!retSetting)
                {
                    handler.OnInvalidRetention(logInfo, actualRetention, autoArchiving);
                    result = false;
                }

                retSetting = true;
                try
                {
                    // Only ETW logs are state-checked; classic logs keep retSetting true.
                    if (logInfo.LogType == LogType.Etw)
                        retSetting = CheckState(regPath);
                }
                catch (System.Exception ex)
                {
                    handler.OnCheckStateError(logInfo, ex);
                }

                if (!retSetting)
                {
                    handler.OnInvalidState(logInfo);
                    result = false;
                }
            }

            return result;
        }
    }
}
