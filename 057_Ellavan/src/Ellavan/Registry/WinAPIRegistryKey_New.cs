using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Text;
using Microsoft.Win32;
using Ellavan.RegistryKey;
using Ellavan.Win32Api;
using static Ellavan.Win32Api.Security;

namespace Ellavan.Registry
{
    /// <summary>
    /// A registry key over an IRegistryKey (advapi32 handle, loaded hive or offline hive file):
    /// every member is one or more calls of the key, a failing call throws Win32ErrorException.
    /// </summary>
    public class WinAPIRegistryKey_New : WinAPIRegistryKeyBase
    {
        private const int ERROR_FILE_NOT_FOUND = 2;
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_NO_MORE_ITEMS = 259;

        private readonly RegistryHive hive;
        private readonly bool useBackupPrivilege;
        private readonly bool subkeysUseBackupPrivilege;
        private readonly PlatformInfo platform;
        private readonly string path;
        private readonly WinAPIRegistryKey_New parent;
        protected IRegistryKey key;
        private REGSAM defaultSam = REGSAM.KEY_READ;

        public WinAPIRegistryKey_New(RegistryHive hive, bool useBackupPrivilege, IRegistryKey key, PlatformInfo platform, bool subkeysUseBackupPrivilege)
            : this(hive, useBackupPrivilege, key, platform, subkeysUseBackupPrivilege, string.Empty, null)
        {
        }

        protected WinAPIRegistryKey_New(RegistryHive hive, bool useBackupPrivilege, IRegistryKey key, PlatformInfo platform,
            bool subkeysUseBackupPrivilege, string path, WinAPIRegistryKey_New parent)
        {
            if (key == null)
                throw new ArgumentNullException("key");
            this.hive = hive;
            this.useBackupPrivilege = useBackupPrivilege;
            this.subkeysUseBackupPrivilege = subkeysUseBackupPrivilege;
            this.key = key;
            this.platform = platform;
            this.path = path ?? string.Empty;
            this.parent = parent;
        }

        private static void Check(int result)
        {
            if (result != Win32Consts.ERROR_SUCCESS)
                throw new Win32ErrorException(result);
        }

        protected virtual WinAPIRegistryKey_New CreateChild(IRegistryKey subkey, string subPath, WinAPIRegistryKey_New parentKey)
        {
            return new WinAPIRegistryKey_New(hive, subkeysUseBackupPrivilege, subkey, platform, subkeysUseBackupPrivilege, subPath, parentKey);
        }

        private string ChildPath(string name)
        {
            return path.Length == 0 ? name : path + @"\" + name;
        }

        public override REGSAM LiteSam
        {
            get { return REGSAM.KEY_READ | REGSAM.ACCESS_SYSTEM_SECURITY; }
        }

        public override REGSAM DefaultREGSAM
        {
            get { return defaultSam; }
            set { defaultSam = value; }
        }

        public override RegistryHive HiveBase { get { return hive; } }

        public override string Name
        {
            get
            {
                if (path.Length == 0)
                    return HiveName(hive);
                int i = path.LastIndexOf('\\');
                return i < 0 ? path : path.Substring(i + 1);
            }
        }

        public override string Path { get { return path; } }

        /// <summary>
        /// The name a hive's root key has in Microsoft.Win32.RegistryKey ("HKEY_LOCAL_MACHINE").
        /// </summary>
        private static string HiveName(RegistryHive hive)
        {
            switch (hive)
            {
                case RegistryHive.ClassesRoot: return "HKEY_CLASSES_ROOT";
                case RegistryHive.CurrentUser: return "HKEY_CURRENT_USER";
                case RegistryHive.LocalMachine: return "HKEY_LOCAL_MACHINE";
                case RegistryHive.Users: return "HKEY_USERS";
                case RegistryHive.PerformanceData: return "HKEY_PERFORMANCE_DATA";
                case RegistryHive.CurrentConfig: return "HKEY_CURRENT_CONFIG";
                default: return hive.ToString();
            }
        }

        public override WinAPIRegistryKeyBase ParentBase { get { return parent; } }

        public override PlatformInfo TargetPlatformBase { get { return platform; } }

        public bool UseBackupPrivilege { get { return useBackupPrivilege; } }

        private void QueryCounts(out int subkeys, out int values)
        {
            int classSize, subkeyNameMax, subkeyClassMax, valueNameMax, valueMax, sdSize;
            Win32Unicode.FILETIME lastWrite;
            Check(key.QueryInfoKey(null, out classSize, out subkeys, out subkeyNameMax, out subkeyClassMax, out values,
                out valueNameMax, out valueMax, out sdSize, out lastWrite));
        }

        public override int SubKeyCount
        {
            get { int s, v; QueryCounts(out s, out v); return s; }
        }

        public override int ValueCount
        {
            get { int s, v; QueryCounts(out s, out v); return v; }
        }

        public override void Dispose()
        {
            Close();
        }

        public override void Close()
        {
            if (key != null)
                key.Close();
        }

        public override void Flush()
        {
            Check(key.Flush());
        }

        public override bool SubKeyExist(string name)
        {
            IRegistryKey subkey;
            int result = key.OpenSubkey(name, LiteSam & ~REGSAM.ACCESS_SYSTEM_SECURITY, out subkey);
            if (result == ERROR_FILE_NOT_FOUND)
                return false;
            Check(result);
            subkey.Dispose();
            return true;
        }

        public override WinAPIRegistryKeyBase OpenSubKeyBase(string p, bool calculateParent = false)
        {
            return OpenSubKeyBase(p, defaultSam, calculateParent);
        }

        /// <summary>
        /// A missing subkey gives null, as RegistryKey.OpenSubKey does.
        /// </summary>
        public override WinAPIRegistryKeyBase OpenSubKeyBase(string name, REGSAM sam, bool calculateParent = false)
        {
            IRegistryKey subkey;
            int result = key.OpenSubkey(name, sam, out subkey);
            if (result == ERROR_FILE_NOT_FOUND)
                return null;
            Check(result);
            return CreateChild(subkey, ChildPath(name), calculateParent ? this : null);
        }

        public override WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, bool calculateParent = false)
        {
            return CreateSubKeyBase(subkey, REGSAM.KEY_ALL_ACCESS, calculateParent);
        }

        public override WinAPIRegistryKeyBase CreateSubKeyBase(string subkey, REGSAM regSam, bool calculateParent = false)
        {
            IRegistryKey newKey;
            RegResult disposition;
            Check(key.CreateSubkey(subkey, null, useBackupPrivilege ? CreateKeyOptions.BackupRestore : CreateKeyOptions.NonVolatile,
                regSam, null, out disposition, out newKey));
            return CreateChild(newKey, ChildPath(subkey), calculateParent ? this : null);
        }

        public override void DeleteSubKey(string subkey)
        {
            DeleteSubKey(subkey, true);
        }

        public override void DeleteSubKey(string subkey, bool throwOnMissingSubKey)
        {
            int result = key.DeleteSubkey(subkey, platform != null && platform.AddressWidth == 64 ? REGSAM.KEY_WOW64_64KEY : 0);
            if (result == ERROR_FILE_NOT_FOUND && !throwOnMissingSubKey)
                return;
            Check(result);
        }

        public override void DeleteSubKeyTree(string subkey)
        {
            using (var child = OpenSubKeyBase(subkey, REGSAM.KEY_ALL_ACCESS))
            {
                if (child == null)
                    throw new ArgumentException(subkey, "subkey");
                foreach (string name in child.GetSubKeyNames())
                    child.DeleteSubKeyTree(name);
            }
            DeleteSubKey(subkey);
        }

        private string[] Enumerate(Func<int, StringBuilder, int> enumerate)
        {
            var names = new List<string>();
            var sb = new StringBuilder(256);
            for (int i = 0; ; i++)
            {
                sb.Length = 0;
                int result = enumerate(i, sb);
                if (result == ERROR_NO_MORE_ITEMS)
                    break;
                if (result == ERROR_MORE_DATA)
                {
                    sb.Capacity = Math.Max(sb.Capacity * 2, 16384);
                    i--;
                    continue;
                }
                Check(result);
                names.Add(sb.ToString());
            }
            return names.ToArray();
        }

        public override string[] GetSubKeyNames()
        {
            return Enumerate((i, sb) => { int size; return key.EnumSubkey(i, sb, out size); });
        }

        public override string[] GetValueNames()
        {
            return Enumerate((i, sb) => { int size; return key.EnumValue(i, sb, out size); });
        }

        public override bool ValueExists(string valueName)
        {
            RegistryValueKind kind;
            int size;
            int result = key.GetValue(valueName, out kind, null, out size);
            return result == Win32Consts.ERROR_SUCCESS || result == ERROR_MORE_DATA;
        }

        public override object GetValue(string p)
        {
            return GetValue(p, null);
        }

        public override object GetValue(string p, object def)
        {
            RegistryValueKind kind;
            return GetValue(p, out kind, def);
        }

        /// <summary>
        /// A missing value gives def; data are turned into the type RegistryKey.GetValue gives for
        /// the value's kind (expandable strings are not expanded).
        /// </summary>
        public override object GetValue(string name, out RegistryValueKind type, object def = null)
        {
            int size;
            int result = key.GetValue(name, out type, null, out size);
            if (result == ERROR_FILE_NOT_FOUND)
                return def;
            if (result != ERROR_MORE_DATA)
                Check(result);
            byte[] data = new byte[size];
            if (size > 0)
                Check(key.GetValue(name, out type, data, out size));
            return FromBytes(type, data, size);
        }

        private static object FromBytes(RegistryValueKind kind, byte[] data, int size)
        {
            switch (kind)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    return Encoding.Unicode.GetString(data, 0, size).TrimEnd('\0');
                case RegistryValueKind.MultiString:
                    return Encoding.Unicode.GetString(data, 0, size).TrimEnd('\0')
                        .Split(new[] { '\0' }, StringSplitOptions.None);
                case RegistryValueKind.DWord:
                    return size >= 4 ? BitConverter.ToInt32(data, 0) : 0;
                case RegistryValueKind.QWord:
                    return size >= 8 ? BitConverter.ToInt64(data, 0) : 0L;
                default:
                    byte[] copy = new byte[size];
                    Array.Copy(data, copy, size);
                    return copy;
            }
        }

        private static byte[] ToBytes(object value, RegistryValueKind kind)
        {
            switch (kind)
            {
                case RegistryValueKind.String:
                case RegistryValueKind.ExpandString:
                    return Encoding.Unicode.GetBytes(Convert.ToString(value) + "\0");
                case RegistryValueKind.MultiString:
                    return Encoding.Unicode.GetBytes(string.Join("\0", (string[])value) + "\0\0");
                case RegistryValueKind.DWord:
                    return BitConverter.GetBytes(Convert.ToInt32(value));
                case RegistryValueKind.QWord:
                    return BitConverter.GetBytes(Convert.ToInt64(value));
                default:
                    return (byte[])value;
            }
        }

        public override void SetValue(string name, object value)
        {
            RegistryValueKind kind = value is int ? RegistryValueKind.DWord
                : value is long ? RegistryValueKind.QWord
                : value is string[] ? RegistryValueKind.MultiString
                : value is byte[] ? RegistryValueKind.Binary
                : RegistryValueKind.String;
            SetValue(name, value, kind);
        }

        public override void SetValue(string name, object value, RegistryValueKind valueKind)
        {
            byte[] data = ToBytes(value, valueKind);
            GCHandle pin = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                Check(key.SetValue(name, valueKind, pin.AddrOfPinnedObject(), data.Length));
            }
            finally
            {
                pin.Free();
            }
        }

        public override void DeleteValue(string name)
        {
            DeleteValue(name, true);
        }

        public override void DeleteValue(string name, bool throwOnMissingValue)
        {
            int result = key.DeleteValue(name);
            if (result == ERROR_FILE_NOT_FOUND && !throwOnMissingValue)
                return;
            Check(result);
        }

        public override bool ValuesEqualsBase(WinAPIRegistryKeyBase ext, params string[] valNames)
        {
            foreach (string valName in valNames)
            {
                object mine = GetValue(valName);
                object theirs = ext.GetValue(valName);
                if (mine == null || theirs == null)
                {
                    if (mine != theirs)
                        return false;
                    continue;
                }
                if (mine is Array && theirs is Array)
                {
                    var a = (Array)mine;
                    var b = (Array)theirs;
                    if (a.Length != b.Length)
                        return false;
                    for (int i = 0; i < a.Length; i++)
                        if (!Equals(a.GetValue(i), b.GetValue(i)))
                            return false;
                }
                else if (!mine.Equals(theirs))
                    return false;
            }
            return true;
        }

        public override RegistrySecurity GetAccessControl()
        {
            return GetAccessControl(AccessControlSections.Access | AccessControlSections.Owner | AccessControlSections.Group);
        }

        public override RegistrySecurity GetAccessControl(AccessControlSections accessControlSections)
        {
            var sec = new RegistrySecurity();
            sec.SetSecurityDescriptorBinaryForm(RemotedGetAccessControl(accessControlSections), accessControlSections);
            return sec;
        }

        private static SecurityInfos ToSecurityInfos(AccessControlSections sections)
        {
            SecurityInfos infos = 0;
            if ((sections & AccessControlSections.Owner) != 0) infos |= SecurityInfos.Owner;
            if ((sections & AccessControlSections.Group) != 0) infos |= SecurityInfos.Group;
            if ((sections & AccessControlSections.Access) != 0) infos |= SecurityInfos.DiscretionaryAcl;
            if ((sections & AccessControlSections.Audit) != 0) infos |= SecurityInfos.SystemAcl;
            return infos;
        }

        public override byte[] RemotedGetAccessControl(AccessControlSections accessControlSections)
        {
            SecurityInfos infos = ToSecurityInfos(accessControlSections);
            int size;
            int result = key.GetSecurity(infos, null, out size);
            if (result != ERROR_MORE_DATA && result != 122 /* ERROR_INSUFFICIENT_BUFFER */)
                Check(result);
            byte[] sd = new byte[size];
            Check(key.GetSecurity(infos, sd, out size));
            return sd;
        }

        private static SecurityInfo ToSecurityInfo(AccessControlSections sections)
        {
            SecurityInfo info = 0;
            if ((sections & AccessControlSections.Owner) != 0) info |= SecurityInfo.Owner;
            if ((sections & AccessControlSections.Group) != 0) info |= SecurityInfo.Group;
            if ((sections & AccessControlSections.Access) != 0) info |= SecurityInfo.Dacl;
            if ((sections & AccessControlSections.Audit) != 0) info |= SecurityInfo.Sacl;
            return info;
        }

        public override void SetAccessControl(CommonObjectSecurity registrySecurity)
        {
            SetAccessControl(registrySecurity, SecurityInfo.Owner | SecurityInfo.Group | SecurityInfo.Dacl);
        }

        public override void SetAccessControl(GenericSecurityDescriptor rawSD)
        {
            byte[] sd = new byte[rawSD.BinaryLength];
            rawSD.GetBinaryForm(sd, 0);
            RemotedSetAccessControl(sd);
        }

        public override void SetAccessControl(CommonObjectSecurity registrySecurity, SecurityInfo secInfos)
        {
            RemotedSetAccessControl(registrySecurity.GetSecurityDescriptorBinaryForm(), secInfos);
        }

        public override void RemotedSetAccessControl(byte[] sddlBin)
        {
            RemotedSetAccessControl(sddlBin, SecurityInfo.Owner | SecurityInfo.Group | SecurityInfo.Dacl);
        }

        public override void RemotedSetAccessControl(byte[] sddlBin, SecurityInfo secInfos)
        {
            Check(key.SetSecurity(secInfos, sddlBin));
        }

        public override void SaveKey(string path)
        {
            Check(key.Save(path));
        }
    }
}
