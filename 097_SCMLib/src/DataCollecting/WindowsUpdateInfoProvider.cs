/*
 * Collects one server's Windows Update configuration and returns it as a single record with four
 * properties: the install notification level, who owns that setting, the intranet update server
 * address, and who owns that server setting. GetData first reads the applied Group Policy registry
 * settings from the RSOP computer namespace over WMI. It falls back to reading the policy keys
 * from the local or remote registry when WMI yields no owner or a level of 5, or, for the server,
 * no source. The notification number is normalized by CheckRegistryValue, which also consults the
 * target's OS version, before it is mapped to display text. The WMI, registry and OS-version
 * accessors are protected virtual and can be overridden, and any exception during collection marks
 * the record failed and routes it to the error handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Management;
using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Ellavan.RegistryKey;
using Ellavan.Registry;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// The record is labeled with ProviderNamespace and ProviderClassName. Its values are read by
    /// this class from RSOP_RegistryPolicySetting, RSOP_GPO and registry keys.
    /// </summary>
    public class WindowsUpdateInfoProvider : ServerInfoProvider
    {
        public const string ProviderNamespace = @"root\microsoft";
        public const string ProviderClassName = @"Microsoft_WindowsUpdate";
        public const string ProviderName = @"Windows Update status provider";

        public const string PropertyInstallNotificationName = "NotificationLevel";
        public const string PropertyConfigurationOwnerName = "ConfigurationSource";
        public const string PropertyWUServerName = "WUServer";
        public const string PropertyWUServerOwnerName = "WUServerSource";
        /// <summary>
        /// This text has three uses: the owner when nothing identifies one, the server text when
        /// the intranet server policy is off, and the display text for the Disabled notification
        /// type.
        /// </summary>
        public const string SettingsOwnerNotAvailable = "Not available";
        public const string SettingsOwnerLocalUser = "Local User";
        public const string SettingsOwnerLocalGroup = "Local Group Policy";

        /// <summary>
        /// IsLocal chooses between local and remote registry access in OpenRegistry, and IsWmiLocal
        /// chooses "." or the server name in the WMI scope path.
        /// </summary>
        private readonly WMISnapShot.SnapshotOptions _wmiOptions;
        /// <summary>
        /// Applied only to WMI scopes, and only when it is non-null and not a service account;
        /// registry access in OpenRegistry does not use it.
        /// </summary>
        private readonly NetworkCredential _credential = null;
        public WindowsUpdateInfoProvider(string serverName, ErrorHandler handler, WMISnapShot.SnapshotOptions wmiOptions, NetworkCredential credential, SCMLib.Omits.OmitCollectList omitList, Ellavan.WSA.Common.ICancellationToken cancellationToken)
            : base(serverName, handler, omitList, cancellationToken)
        {
            _wmiOptions = wmiOptions;
            _credential = credential;
        }
        /// <summary>
        /// Holds one entry for each of the five enum members, and GetData indexes it with the
        /// result of CheckRegistryValue.
        /// </summary>
        private static readonly Dictionary<InstallNotificationType, string> InstallNotificationString = new Dictionary<InstallNotificationType, string>()
        {
            { InstallNotificationType.NotConfigured, "Not configured" },
            { InstallNotificationType.Disabled, WindowsUpdateInfoProvider.SettingsOwnerNotAvailable },
             { InstallNotificationType.NotifyBeforeDownload, "Autodownload and notify for installation" },
            { InstallNotificationType.NotifyBeforeInstallation, "Notify for download and notify for installation" },
            { InstallNotificationType.ScheduledInstallation, "Automatic install and reboot schedule" }
        };
        /// <summary>
        /// The same class name is also the key GetData checks against the omit list.
        /// </summary>
        public override string[] WMIClassList
        {
            get
            {
                return new string[] { WindowsUpdateInfoProvider.ProviderClassName };
            }
        }
        public override string NameSpace
        {
            get
            {
                return WindowsUpdateInfoProvider.ProviderNamespace;
            }
        }

        public override string ToString()
        {
            return WindowsUpdateInfoProvider.ProviderName;
        }

        /// <summary>
        /// Does nothing, so GetData needs no prior setup from this class.
        /// </summary>
        public override void Init()
        {

        }

        /// <summary>
        /// Returns an empty array when cancellation was requested; every other path returns exactly
        /// one record, either failed or filled with four properties.
        /// </summary>
        public override IEnumerable<RecordBuilder> GetData()
        {
            /*********************************
             * WMI
             * https://msdn.microsoft.com/en-us/library/aa394322(v=vs.85).aspx
             * 
             * Registry
             *  https://support.microsoft.com/en-us/kb/826471
             *********************************/
            if (_cancel.IsCancellationRequested) return new RecordBuilder[] { };
            // An omitted class still produces a record, marked failed, and neither WMI nor the
            // registry is touched.
            if (this.IsObjMatchToOmit(WindowsUpdateInfoProvider.ProviderClassName))
            {
                return new RecordBuilder[] { new RecordBuilder(_serverName, WindowsUpdateInfoProvider.ProviderNamespace, WindowsUpdateInfoProvider.ProviderClassName) { IsFailed = true } };
            }

            RecordBuilder result = new RecordBuilder(_serverName, WindowsUpdateInfoProvider.ProviderNamespace, WindowsUpdateInfoProvider.ProviderClassName);

            Tracer.TraceFormatInfo(Tracer.Level.Level100, @"Windows update, Is local: {0}; Is WMI local: {1}", _wmiOptions.IsLocal, _wmiOptions.IsWmiLocal);

            try
            {
                var userSettings = GetUserWMISettings();
                // The registry result replaces the WMI result entirely, not field by field. This
                // happens when WMI found no rows (the default struct leaves the owner null), when
                // the GPO name lookup returned null, or when the level is 5.
                if (userSettings.NotificationSettingsOwner == null || userSettings.NotificationLevel == 5)
                {
                    userSettings = GetUserSettings();
                }

                // A nonzero NoAutoUpdate forces 1 (Disabled) whatever AUOptions says; otherwise a
                // missing AUOptions becomes 0. For example, AUOptions 4 with NoAutoUpdate 1 gives
                // 1, and both missing gives 0.
                int valueInstallNotification = userSettings.AutomaticUpdatesDisabled.GetValueOrDefault() != 0 ? 1 : userSettings.NotificationLevel.GetValueOrDefault();

                string settingsOwner = userSettings.NotificationSettingsOwner;

                InstallNotificationType fixedInstallNotification = CheckRegistryValue(valueInstallNotification);
                // If normalization changed the number, the owner is overwritten with Local Group
                // Policy. For example, 7 becomes 3, and 0 on an OS with major version 10 becomes
                // 4; both differ from the input, so both take this branch.
                if ((int)fixedInstallNotification != valueInstallNotification)
                {
                    Tracer.TraceFormatInfo(Tracer.Level.Level100, "Install notification value is not valid: {0}, setting to {1}", valueInstallNotification, fixedInstallNotification);
                    settingsOwner = WindowsUpdateInfoProvider.SettingsOwnerLocalGroup;
                }

                // Covers a registry result with no values found, as well as an empty GPO name.
                if (string.IsNullOrEmpty(settingsOwner))
                {
                    settingsOwner = WindowsUpdateInfoProvider.SettingsOwnerNotAvailable;
                }

                result.AddProperty(PropertyInstallNotificationName, InstallNotificationString[fixedInstallNotification]);
                result.AddProperty(PropertyConfigurationOwnerName, settingsOwner);
                // Falls back to the registry when WMI returned no rows (default struct, null
                // source) or the GPO name lookup gave null.
                var wuServer = GetWuServer();
                if (wuServer.WUSource == null)
                {
                    wuServer = GetWuServer2();
                }
                result.AddProperty(PropertyWUServerName, wuServer.WUServerURI);
                result.AddProperty(PropertyWUServerOwnerName, wuServer.WUSource);
            }
            catch (Exception ex)
            {
                // A failure in any step marks the whole record failed; the other data source is
                // not tried after an exception.
                result.IsFailed = true;
                this.ProcessCollectingError(ex, result);
            }
            return new RecordBuilder[] { result };
        }

        /// <summary>
        /// Builds "type : message", passes it to the handler with a code derived from the
        /// exception, and traces the full exception only when the handler returns true.
        /// </summary>
        private void ProcessCollectingError(Exception ex, RecordBuilder record)
        {
            string error = ex.GetType() + " : " + ex.Message;
            if (_errorHandler(error, ServerInfoProvider.GetVaildErrorCodeFromException(ex), record, WindowsUpdateInfoProvider.ProviderName))
            {
                Tracer.TraceFormatInfo("{0}{1}{2}", System.Environment.NewLine, error, ex);
            }
        }

        /// <summary>
        /// The returned key is owned by the caller; both callers dispose it with a using block.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual IRegistryKey OpenRegistry(RegistryHive hive)
        {
            if (!_wmiOptions.IsLocal)
                return AdvapiRegistryFactory.OpenRemoteMachineRegistry(hive, _serverName);
            else
                return AdvapiRegistryFactory.OpenLocalRegistry(hive);
        }

        /// <summary>
        /// Connects to root\RSOP\Computer on "." or the target server and runs the given query.
        /// Each result is copied into a WMIRegistryPolicySetting. The raw bytes are traced as hex,
        /// so bytes 04 00 00 00 appear as "04000000". The list is fully built before the searcher
        /// and collection are disposed.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual IEnumerable<WMIRegistryPolicySetting> QueryWMIRegistry(string query)
        {
            string serverNameForQuery = _wmiOptions.IsWmiLocal ? "." : _serverName;
            string path = string.Format(@"\\{0}\root\RSOP\Computer", serverNameForQuery);
            ManagementScope managementScope = new ManagementScope(path, null);
            // Without a user name on the scope options, the connection uses the calling process's
            // own identity.
            if (_credential != null)
            {
                if (!SCMLib.Impersonation.ImpersonateHelper.IsServiceAccount(_credential))
                {
                    managementScope.Options.Username = _credential.UserName;
                    managementScope.Options.Password = _credential.Password;
                }
            }
            List<WMIRegistryPolicySetting> settings = new List<WMIRegistryPolicySetting>();

            Tracer.TraceFormatInfo(Tracer.Level.Level100, "WMI scope path: {0}, query: {1}", path, query);

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, new ObjectQuery(query)))
            using (ManagementObjectCollection collections = searcher.Get())
            {
                foreach (ManagementBaseObject managementObject in collections)
                {
                    WMIRegistryPolicySetting setting = new WMIRegistryPolicySetting()
                    {
                        ValueName = (string)managementObject["ValueName"],
                        Value = (byte[])managementObject["Value"],
                        IsDeleted = (bool)managementObject["IsDeleted"],
                        GPOId = (string)managementObject["GPOID"]
                    };

                    Tracer.TraceFormatInfo(Tracer.Level.Level100, "{0} registry value: ValueName: {1}, Value: {2}, GPOId: {3}",
                        setting.IsDeleted ? "Deleted" : "Existed",
                        setting.ValueName,
                        setting.Value.Aggregate(string.Empty, (current, value) => current + value.ToString("X2")),
                        setting.GPOId);

                    settings.Add(setting);
                    // Each object is disposed once its four fields have been copied out.
                    managementObject.Dispose();
                }
            }
            return settings.ToArray();
        }

        /// <summary>
        /// Escapes backslashes and single quotes in the ID, so abc'd becomes abc\'d, then wraps it
        /// in braces for the InstanceID match. Uses the same scope rules as QueryWMIRegistry and
        /// returns the Name of the first matching RSOP_GPO, or null when none matches.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual string QueryWMIGPOName(string gpoid)
        {
            string serverNameForQuery = _wmiOptions.IsWmiLocal ? "." : _serverName;
            string path = string.Format(@"\\{0}\root\RSOP\Computer", serverNameForQuery);
            ManagementScope managementScope = new ManagementScope(path, null);
            if (_credential != null)
            {
                if (!SCMLib.Impersonation.ImpersonateHelper.IsServiceAccount(_credential))
                {
                    managementScope.Options.Username = _credential.UserName;
                    managementScope.Options.Password = _credential.Password;
                }
            }

            string escapedGpoId = gpoid == null ? null : gpoid.Replace("\\", "\\\\").Replace("'", "\\'");
            ObjectQuery objectQuery = new ObjectQuery("select * from RSOP_GPO WHERE InstanceID='{" + escapedGpoId + "}'");

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, objectQuery))
            using (ManagementObjectCollection collections = searcher.Get())
            {
                foreach (ManagementBaseObject managementObject in collections)
                {                     
                    return (string)managementObject["Name"];
                }
            }
            return null;
        }

        [ExcludeFromCodeCoverage]
        protected virtual System.Version GetOsVersion(string serverName)
        {
            return Funcs.GetOsVersion(serverName);
        }

        #region private

        /// <summary>
        /// Reads the value into a 4-byte buffer and converts those bytes with BitConverter.ToInt32;
        /// a DWORD of 3 stored as 03 00 00 00 yields 3. Returns defaultValue when the subkey cannot
        /// be opened or the read does not return S_OK. The opened subkey is disposed in finally on
        /// every path.
        /// </summary>
        private static int? GetRegistryValueIfExist(IRegistryKey lmhive, string subkey, string value, int? defaultValue)
        {
            IRegistryKey updateReg = null;
            try
            {
                if (lmhive.OpenSubkey(subkey, REGSAM.KEY_READ, out updateReg) == RegLibError.S_OK)
                {
                    Microsoft.Win32.RegistryValueKind registryValueKind;
                    byte[] resultValues = new byte[4];
                    int resultLength;
                    if (updateReg.GetValue(value, out registryValueKind, resultValues, out resultLength) == RegLibError.S_OK)
                    {
                        return BitConverter.ToInt32(resultValues, 0);
                    }
                }
                return defaultValue;
            }
            finally
            {
                if (updateReg != null) updateReg.Dispose();
            }
        }

        /// <summary>
        /// Calls GetValue twice: first with a null buffer to learn the length, then with a buffer
        /// of that size. The bytes are decoded with code page 20127 and trailing NUL characters are
        /// trimmed. Returns null when the subkey or value is absent.
        /// </summary>
        private static string GetRegistryStringValueIfExist(IRegistryKey lmhive, string subkey, string value)
        {
            IRegistryKey windowsUpdateReg = null;
            try
            {
                if (lmhive.OpenSubkey(subkey, REGSAM.KEY_READ, out windowsUpdateReg) == RegLibError.S_OK)
                {
                    Microsoft.Win32.RegistryValueKind registryValueKind;
                    byte[] resultValues;
                    int resultLength;
                    if (windowsUpdateReg.GetValue(value, out registryValueKind, (byte[])null, out resultLength) == RegLibError.S_OK)
                    {
                        resultValues = new byte[resultLength];
                        windowsUpdateReg.GetValue(value, out registryValueKind, resultValues, out resultLength);
                        return Encoding.GetEncoding(20127).GetString(resultValues).TrimEnd('\0');
                    }
                }
                return null;
            }
            finally
            {
                if (windowsUpdateReg != null) windowsUpdateReg.Dispose();
            }
        }
        /// <summary>
        /// Takes the first setting whose name matches. The result is null both when none matches
        /// and when that setting is marked deleted.
        /// </summary>
        private static int? GetPolicyValue(IEnumerable<WMIRegistryPolicySetting> policy, string name)
        {
            return policy.FirstOrDefault(q => q.ValueName == name)?.ValueAsInt;
        }
        private static string GetPolicyStringValue(IEnumerable<WMIRegistryPolicySetting> policy, string name)
        {
            return policy.FirstOrDefault(q => q.ValueName == name)?.ValueAsString;
        }
        /// <summary>
        /// The numbers line up with the integer GetData computes, so CheckRegistryValue can cast it
        /// directly; reordering members would change every mapping.
        /// </summary>
        private enum InstallNotificationType
        {
            NotConfigured = 0,
            Disabled = 1,
            NotifyBeforeDownload = 2, 
            NotifyBeforeInstallation =3,
            ScheduledInstallation = 4,
        }

        /// <summary>
        /// A default instance has every field null, and GetData reads a null owner as "no answer"
        /// to trigger the registry fallback.
        /// </summary>
        private struct WindowsUpdateSettings
        {
            public readonly int? NotificationLevel; 
            public readonly int? AutomaticUpdatesDisabled;
            public readonly string NotificationSettingsOwner;
            public WindowsUpdateSettings(int? notificationLevel, int? automaticUpdatesDisabled, string notificationOwner)
            {
                NotificationLevel = notificationLevel;
                AutomaticUpdatesDisabled = automaticUpdatesDisabled;
                NotificationSettingsOwner = notificationOwner;
            }
            public override string ToString()
            {
                return string.Format("OWNER: {0}, NotificationLevel: {1}, AutomaticUpdatesDisabled:{2}",
                    NotificationSettingsOwner, NotificationLevel, AutomaticUpdatesDisabled);
            }
        }

        /// <summary>
        /// Holds one copied RSOP_RegistryPolicySetting row with its raw bytes; both typed views
        /// return null for a row marked deleted.
        /// </summary>
        protected class WMIRegistryPolicySetting
        {
            string _valueName;
            internal string ValueName { get { return _valueName; } set { _valueName = value; } }
            bool _isDeleted;
            internal bool IsDeleted { get { return _isDeleted; } set { _isDeleted = value; } }
            string _gpoID;
            internal string GPOId { get { return _gpoID; } set { _gpoID = value; } }
            byte[] _value;
            internal byte[] Value { get { return _value; } set { _value = value; } }
            /// <summary>
            /// Trailing NULs are trimmed, so bytes for "abc" followed by two zero bytes decode to
            /// "abc".
            /// </summary>
            internal string ValueAsString
            {
                get
                {
                    if (IsDeleted) return null;
                    return Encoding.GetEncoding(20127).GetString(Value).TrimEnd('\0');
                }
            }
            /// <summary>
            /// Reads the first four bytes as an Int32, the same conversion the registry path uses.
            /// </summary>
            internal int? ValueAsInt
            {
                get
                {
                    if (IsDeleted)
                    {
                        return (int?)null;
                    }
                    else
                    {
                        return BitConverter.ToInt32(Value, 0);
                    }
                }
            }
        }

        /// <summary>
        /// A default instance has a null source, which is what makes GetData fall back to
        /// GetWuServer2.
        /// </summary>
        private struct WindowsUpdateServer
        {
            public readonly bool WUServerPolicyEnabled;
            public readonly string WUServerURI;
            public readonly string WUSource;
            public WindowsUpdateServer(bool wuServerPolicyEnabled, string wuSourceURI,string wuSource)
            {
                WUServerPolicyEnabled = wuServerPolicyEnabled;
                WUServerURI = wuSourceURI;
                WUSource = wuSource;
            }
        }

        /// <summary>
        /// Registry fallback for the notification settings. Reads AUOptions and NoAutoUpdate under
        /// Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate. The owner is Local
        /// Group Policy when either value was found, and Not available otherwise.
        /// </summary>
        private WindowsUpdateSettings GetUserSettings()
        {
            /*
             * https://support.microsoft.com/en-us/help/826471/registry-entries-for-windows-update
             * Registry Keys (HKLM)
            Registry Path: HKLM\Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate

            AUOptions (Type: REG_DWORD)  related policy: 
            AUAllowed                                   'Configure Automatic Updates'
            NoAUShutdownOption                          'Do not display 'Install Updates and Shut Down'
            NoAUAsDefaultShutdownOption                 'Do not adjust default option to 'Install Updates and Shut Down'
            ElevateNonAdmins                            'Allow non-administrators to receive update notifications'
            IncludeRecommendedUpdates                   'Allow updates for recommended ...'
            
            TargetReleaseVersion                        Select the target Feature Update version
            TargetReleaseVersionInfo                    What’s your Product Version?
            
            UseWUServer                                  'Specify intranet Microsoft update service location'
            WUServer                                    'Set the intranet update service for detecting updates'
            WUStatusServer

            HKLM\Software\Policies\Microsoft\Windows\WindowsUpdate
            SetProxyBehaviorForUpdateDetection
            UpdateServiceURLAlternative
             * */
            using (IRegistryKey lmhive = this.OpenRegistry(RegistryHive.LocalMachine))
            {
                int? notificationLevel = GetRegistryValueIfExist(lmhive, @"Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate", "AUOptions", null);
                int? automaticUpdatesDisabled = GetRegistryValueIfExist(lmhive, @"Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate", "NoAutoUpdate", null);
                Tracer.TraceFormatInfo(Tracer.Level.Level100, "Policy registry key {0}", @"Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate");
                Tracer.TraceFormatInfo(Tracer.Level.Level100, "Policy registry value AUOptions = {0}", notificationLevel);
                Tracer.TraceFormatInfo(Tracer.Level.Level100, "Policy registry value NoAutoUpdate = {0}", automaticUpdatesDisabled);
                // The current level is passed as the default, so a 5 stays 5 and a null stays null
                // when the AU policy key lacks AUOptions.
                if (notificationLevel == null || notificationLevel == 5)
                {
                    notificationLevel = GetRegistryValueIfExist(lmhive, @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU", "AUOptions", notificationLevel);
                }
                var userInfo = new WindowsUpdateSettings(notificationLevel, automaticUpdatesDisabled, notificationLevel.HasValue || automaticUpdatesDisabled.HasValue ? WindowsUpdateInfoProvider.SettingsOwnerLocalGroup : WindowsUpdateInfoProvider.SettingsOwnerNotAvailable);
                Tracer.TraceFormatInfo(Tracer.Level.Level100, "Policy user value = {0}", userInfo.ToString());
                return userInfo;
            }
        }


        /// <summary>
        /// Queries RSOP for AUOptions and NoAutoUpdate under the AU policy key. With no rows it
        /// returns the default struct, whose null owner sends GetData to the registry.
        /// </summary>
        private WindowsUpdateSettings GetUserWMISettings()
        {
            WindowsUpdateSettings userInfo = default;
            string query = @"select * from RSOP_RegistryPolicySetting WHERE ((registryKey = 'HKEY_LOCAL_MACHINE\\Software\\Policies\\Microsoft\\Windows\\WindowsUpdate\\AU' and valueName = 'AUOptions') or (registryKey = 'HKEY_LOCAL_MACHINE\\Software\\Policies\\Microsoft\\Windows\\WindowsUpdate\\AU' and valueName = 'NoAutoUpdate'))";
            WMIRegistryPolicySetting[] policy = QueryWMIRegistry(query).ToArray();
            if (policy.Any())
            {
                // The owner comes from the first row only, even when the two values were applied
                // by different GPOs.
                string gpoId = policy.First().GPOId;
                userInfo = new WindowsUpdateSettings(
                                   GetPolicyValue(policy, "AUOptions"),
                                   GetPolicyValue(policy, "NoAutoUpdate"),
                                   gpoId == "{00000000-0000-0000-0000-000000000000}" ? WindowsUpdateInfoProvider.SettingsOwnerLocalUser : QueryWMIGPOName(gpoId));
            }
            
            Tracer.TraceFormatInfo(Tracer.Level.Level100, "WMI Policy user value = {0}", userInfo.ToString());
            return userInfo;
        }
        /// <summary>
        /// Values of 5 and above become NotifyBeforeInstallation (3). Then, on an OS with major
        /// version 10 or later, NotConfigured becomes ScheduledInstallation. For example, 6 gives
        /// 3, 0 on 10.0 gives 4, and 0 on 6.3 stays 0. The OS version is fetched on every call.
        /// </summary>
        private InstallNotificationType CheckRegistryValue(int value)
        {
            InstallNotificationType result = (value < 5 ? (InstallNotificationType)value : InstallNotificationType.NotifyBeforeInstallation);
            Version osVersion = GetOsVersion(_serverName);
            Tracer.TraceFormatInfo(Tracer.Level.Level100, "OS SilentCollect version = {0}.{1}", osVersion.Major, osVersion.Minor);
            if (osVersion.Major >= 10 && result == InstallNotificationType.NotConfigured)
            {
                result = InstallNotificationType.ScheduledInstallation;
                Tracer.TraceFormatInfo(Tracer.Level.Level100, "Windows 10 OS. Setting  to {0}", result);
            }
            return result;
        }

        /// <summary>
        /// Queries RSOP for WUServer, SetProxyBehaviorForUpdateDetection and UseWUServer under both
        /// policy keys. The policy counts as enabled when the first UseWUServer row holds a nonzero
        /// value. Only then is the WUServer string used, which is null if that row is absent;
        /// otherwise the text is Not available. Returns the default struct when there are no rows.
        /// </summary>
        private WindowsUpdateServer GetWuServer()
        {
            string query = @"select * from RSOP_RegistryPolicySetting WHERE ((registryKey = 'HKEY_LOCAL_MACHINE\\Software\\Policies\\Microsoft\\Windows\\WindowsUpdate' and valueName = 'WUServer') or (registryKey = 'HKEY_LOCAL_MACHINE\\Software\\Policies\\Microsoft\\Windows\\WindowsUpdate' and valueName = 'UseWUServer') or (registryKey = 'HKEY_LOCAL_MACHINE\\Software\\Policies\\Microsoft\\Windows\\WindowsUpdate' and valueName = 'SetProxyBehaviorForUpdateDetection') or (registryKey = 'HKEY_LOCAL_MACHINE\\Software\\Policies\\Microsoft\\Windows\\WindowsUpdate\\AU' and valueName = 'UseWUServer'))";
            WMIRegistryPolicySetting[] policy = QueryWMIRegistry(query).ToArray();
            if (policy.Any())
            {
                bool wuServerPolicyEnabled = GetPolicyValue(policy, "UseWUServer").GetValueOrDefault() != 0;
                string gpoId = policy.First().GPOId;
                return new WindowsUpdateServer(wuServerPolicyEnabled, wuServerPolicyEnabled ? GetPolicyStringValue(policy, "WUServer") : WindowsUpdateInfoProvider.SettingsOwnerNotAvailable,
                    gpoId == "{00000000-0000-0000-0000-000000000000}" ? WindowsUpdateInfoProvider.SettingsOwnerLocalUser : QueryWMIGPOName(gpoId));
            }
            return default;
        }

        /// <summary>
        /// Registry fallback for the server. UseWUServer is read under
        /// Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate, and the WUServer
        /// string under Software\Policies\Microsoft\Windows\WindowsUpdate.
        /// </summary>
        private WindowsUpdateServer GetWuServer2()
        {
            using (IRegistryKey lmhive = this.OpenRegistry(RegistryHive.LocalMachine))
            {
                var UseWUServer = GetRegistryValueIfExist(lmhive, @"Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate", "UseWUServer", null);
                // A value of 1 yields the URL, and 0 yields Not available; both report Local Group
                // Policy as owner. A missing value, or any other number such as 2, falls to "Not
                // configured" with no owner.
                if (UseWUServer == 1)
                {
                    return new WindowsUpdateServer(true,
                    GetRegistryStringValueIfExist(lmhive, @"Software\Policies\Microsoft\Windows\WindowsUpdate", "WUServer"),
                    WindowsUpdateInfoProvider.SettingsOwnerLocalGroup);
                }
                else if (UseWUServer == 0)
                {
                    return new WindowsUpdateServer(false, WindowsUpdateInfoProvider.SettingsOwnerNotAvailable, WindowsUpdateInfoProvider.SettingsOwnerLocalGroup);
                }
                else
                {
                    return new WindowsUpdateServer(false, "Not configured", WindowsUpdateInfoProvider.SettingsOwnerNotAvailable);
                }
            }
        }

        #endregion
    }
}
