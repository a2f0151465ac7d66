using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;
using Ellavan.Registry;
using SCMLib.ServerSessions;

namespace SCMLib.AuditConfigurator
{
    /// <summary>
    /// Checks the size, retention and state of event logs on a server through its registry
    /// (the local one when the machine name is null).
    /// </summary>
    internal class EventLogSettingsConfigurator
    {
        public const string LegacyEventlogsKey = @"SYSTEM\CurrentControlSet\services\eventlog";
        public const string EtwEventLogsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WINEVT\Channels";

        private const string EventlogMaxSizeSetting = "MaxSize";
        private const string EventlogMaxSizeHighSetting = "MaxSizeUpper";
        private const string EventlogRetentionSetting = "Retention";
        private const string EventlogAutoArchiveSetting = "AutoBackupLogFiles";
        private const string EventlogStateSetting = "Enabled";

        private readonly string machineName;
        private readonly PlatformInfo platformInfo;
        private readonly bool isServiceAccount;

        public EventLogSettingsConfigurator(string machineName, bool useHostName, PlatformInfo platformInfo, bool isServiceAccount)
        {
            this.machineName = useHostName ? null : machineName;
            this.platformInfo = platformInfo;
            this.isServiceAccount = isServiceAccount;
        }

        /// <summary>
        /// Classic logs live under the services\eventlog key and ETW channels under WINEVT\Channels.
        /// </summary>
        private static string GetLogRegistryKeyName(string logName, LogType logType)
        {
            return ((logType == LogType.Classic) ? LegacyEventlogsKey : EtwEventLogsKey) + @"\" + logName;
        }

        private static WinAPIRegistryKeyBase OpenHklm(string machineName, PlatformInfo platformInfo, bool isServiceAccount)
        {
            var hklm = machineName == null
                ? AdvapiRegistryFactory.OpenLocalRegistry(RegistryHive.LocalMachine)
                : AdvapiRegistryFactory.OpenRemoteMachineRegistry(RegistryHive.LocalMachine, machineName);
            return new WinAPIRegistryKey_New(RegistryHive.LocalMachine, isServiceAccount, hklm, platformInfo, isServiceAccount);
        }

        /// <summary>
        /// A log exists when its key is under the classic or the ETW logs key.
        /// </summary>
        public static bool IsLogExist(string machineName, string logName, LogType logType, PlatformInfo platformInfo, bool isServiceAccount)
        {
            using (var hklm = OpenHklm(machineName, platformInfo, isServiceAccount))
                return hklm.SubKeyExist(GetLogRegistryKeyName(logName, logType));
        }

        /// <summary>
        /// Every log gets all three checks even after an earlier one fails; the result is false if
        /// any check reports an invalid setting.
        /// </summary>
        public bool CheckEventLogPolicy(ICollection<LogInfo> logInfos, LogSettingReader handler)
        {
            bool result = true;
            foreach (LogInfo logInfo in logInfos)
            {
                string regPath = GetLogRegistryKeyName(logInfo.LogName, logInfo.LogType);

                bool retSetting = true;
                ulong logSize = 0;
                try
                {
                    retSetting = CheckSize(regPath, logInfo.Size, out logSize);
                }
                catch (Exception ex)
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
                catch (Exception ex)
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
                    // Only ETW channels have a state value; classic logs always pass this step.
                    if (logInfo.LogType == LogType.Etw)
                        retSetting = CheckState(regPath);
                }
                catch (Exception ex)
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

        /// <summary>
        /// A DWORD value as unsigned, or null when it is missing or of another kind.
        /// </summary>
        private uint? ReadDword(string keyPath, string valueName)
        {
            using (var hklm = OpenHklm(machineName, platformInfo, isServiceAccount))
            using (var key = hklm.OpenSubKeyBase(keyPath))
            {
                if (key == null || !key.ValueExists(valueName))
                    return null;
                RegistryValueKind kind;
                object value = key.GetValue(valueName, out kind);
                return kind == RegistryValueKind.DWord ? (uint?)(uint)(int)value : null;
            }
        }

        private bool CheckSize(string keyPath, ulong expectedSize, out ulong logSize)
        {
            logSize = (ReadDword(keyPath, EventlogMaxSizeSetting) ?? 0) + ((ulong)(ReadDword(keyPath, EventlogMaxSizeHighSetting) ?? 0) << 32);
            return logSize >= expectedSize;
        }

        private bool CheckRetention(string keyPath, out bool autoArchiving, out uint retention)
        {
            // A missing auto-archive value counts as off, the event log's default.
            autoArchiving = (ReadDword(keyPath, EventlogAutoArchiveSetting) ?? 0) != 0;
            retention = ReadDword(keyPath, EventlogRetentionSetting) ?? 0;
            return retention == 0 || (retention == uint.MaxValue && autoArchiving);
        }

        /// <summary>
        /// A missing or non-DWORD value counts as disabled.
        /// </summary>
        private bool CheckState(string keyPath)
        {
            return (ReadDword(keyPath, EventlogStateSetting) ?? 0) != 0;
        }
    }

    /// <summary>
    /// Turns the event log setting checks into warnings and errors for a server.
    /// </summary>
    internal class LogSettingReader
    {
        private readonly IList<string> warnings;
        private readonly IList<Error> errList;
        private readonly string serverName;

        public LogSettingReader(string serverName, IList<string> warnings, IList<Error> errList)
        {
            this.warnings = warnings;
            this.serverName = serverName;
            this.errList = errList;
        }

        public void OnInvalidRetention(LogInfo actualState, uint retention, bool retain)
        {
            string retentionStr = retention.ToString(CultureInfo.InvariantCulture);
            if (retention == 0xffffffff)
                retentionStr = Properties.Resources.MaxRetention;
            else if (retention > 0)
                retentionStr = Funcs.CultureFormatter(CultureInfo.CurrentCulture, Properties.Resources.RetentionInDays, (float)retention / (60 * 60 * 24));
            Tracer.TraceFormatInfo("{0} Retention: {1}", actualState.LogName, retentionStr);
            warnings.Add(Funcs.CultureFormatter(CultureInfo.CurrentCulture, Properties.Resources.EventLogRetentionPolicy, actualState.LogName));
        }

        public void OnInvalidSize(LogInfo actualState, ulong size)
        {
            Tracer.TraceFormatInfo("{0} Size: {1} kb", actualState.LogName, size / 1024);
            warnings.Add(Funcs.CultureFormatter(CultureInfo.CurrentCulture, Properties.Resources.EventLogSizePolicy, actualState.LogName));
        }

        public void OnInvalidState(LogInfo actualState)
        {
            warnings.Add(Funcs.CultureFormatter(CultureInfo.CurrentCulture, Properties.Resources.EventLogNotEnabled, actualState.LogName));
        }

        public void OnCheckSizeError(LogInfo actualState, Exception ex)
        {
            AddError(Properties.Resources.EventLogSizePolicyCheckFailed, actualState, ex);
        }

        public void OnCheckRetentionError(LogInfo actualState, Exception ex)
        {
            AddError(Properties.Resources.EventLogRetentionPolicyCheckFailed, actualState, ex);
        }

        public void OnCheckStateError(LogInfo actualState, Exception ex)
        {
            AddError(Properties.Resources.EventLogStateCheckFailed, actualState, ex);
        }

        private void AddError(string errorFormatter, LogInfo actualState, Exception ex)
        {
            errList.Add(new Error(SeverityLevel.Warning, serverName, Funcs.Formatter(errorFormatter, actualState.LogName, ex.Message)));
            Tracer.TraceFormatInfo(errorFormatter, actualState.LogName, ex);
        }
    }
}
