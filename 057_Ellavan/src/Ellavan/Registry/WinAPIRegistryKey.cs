using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;
using Ellavan.RegistryKey;

namespace Ellavan.Registry
{
    /// <summary>
    /// The earlier form of the advapi32 registry key: opened on the hive of this or another
    /// machine by itself, with OpenSubKey in the form of Microsoft.Win32.RegistryKey.
    /// </summary>
    public class WinAPIRegistryKey : WinAPIRegistryKey_New
    {
        public WinAPIRegistryKey(RegistryHive hive, bool useBackupPrivilege, PlatformInfo platformInfo, bool subkeysUseBackupPrivilege)
            : this(hive, useBackupPrivilege, AdvapiRegistryFactory.OpenLocalRegistry(hive), platformInfo, subkeysUseBackupPrivilege, string.Empty, null)
        {
        }

        private WinAPIRegistryKey(RegistryHive hive, bool useBackupPrivilege, IRegistryKey key, PlatformInfo platformInfo,
            bool subkeysUseBackupPrivilege, string path, WinAPIRegistryKey_New parent)
            : base(hive, useBackupPrivilege, key, platformInfo, subkeysUseBackupPrivilege, path, parent)
        {
        }

        public static WinAPIRegistryKey OpenRemoteBaseKey(RegistryHive hive, string machineName, bool useBackupPrivilege,
            PlatformInfo platformInfo, bool subkeysUseBackupPrivilege)
        {
            return new WinAPIRegistryKey(hive, useBackupPrivilege, AdvapiRegistryFactory.OpenRemoteMachineRegistry(hive, machineName),
                platformInfo, subkeysUseBackupPrivilege, string.Empty, null);
        }

        protected override WinAPIRegistryKey_New CreateChild(IRegistryKey subkey, string subPath, WinAPIRegistryKey_New parentKey)
        {
            return new WinAPIRegistryKey(HiveBase, UseBackupPrivilege, subkey, TargetPlatformBase, UseBackupPrivilege, subPath, parentKey);
        }

        public WinAPIRegistryKey OpenSubKey(string name)
        {
            return (WinAPIRegistryKey)OpenSubKeyBase(name);
        }

        /// <summary>
        /// A copy of the descriptor with only the key's own (explicit) access rules.
        /// </summary>
        public static RegistrySecurity RemoveInheritedACLs(RegistrySecurity sec)
        {
            var result = new RegistrySecurity();
            result.SetSecurityDescriptorBinaryForm(sec.GetSecurityDescriptorBinaryForm(),
                AccessControlSections.Owner | AccessControlSections.Group);
            foreach (RegistryAccessRule rule in sec.GetAccessRules(true, false, typeof(SecurityIdentifier)))
                result.AddAccessRule(rule);
            return result;
        }
    }
}
