namespace LocalPolicyEditor
{
    using System;
    using System.ComponentModel;
    using Ellavan.Win32Api;

    /// <summary>
    /// Reads the advanced audit policy of a machine from its registry (HKLM\SECURITY\Policy\PolAdtEv,
    /// opened with the backup privilege the caller enables): one 16-bit setting per subcategory, in
    /// the subcategory order of the machine's audit policy version, after the value's header.
    /// </summary>
    public class RegistryPolicy
    {
        private const string PolicyKeyPath = @"SECURITY\Policy\PolAdtEv";
        private const int REG_OPTION_BACKUP_RESTORE = 0x0004;
        private const int KEY_QUERY_VALUE = 0x0001;
        private const int HeaderSize = 12;

        private readonly string serverName;
        private readonly AuditPolVersion version;

        public RegistryPolicy(string serverName, AuditPolVersion version)
        {
            this.serverName = serverName;
            this.version = version;
        }

        public AuditPolicyInformationCollection GetAuditSubcategoryInformation(params Guid[] subAudits)
        {
            byte[] data = ReadPolicyValue();
            var result = new AuditPolicyInformationCollection();
            int count = AuditPolicyList.GetMaxSubcategoryIndex(version) + 1;
            for (int i = 0; i < count; i++)
            {
                Guid subcategory = AuditPolicyList.GetSubcategoryByIndex(version, i);
                if (Array.IndexOf(subAudits, subcategory) < 0)
                    continue;
                int offset = HeaderSize + i * 2;
                if (offset + 2 > data.Length)
                    break;
                result.Add(new AUDIT_POLICY_INFORMATION
                {
                    AuditSubCategoryGuid = subcategory,
                    AuditCategoryGuid = AuditPolicyList.GetCategoryBySubcategory(subcategory),
                    AuditingInformation = (AuditEventOption)BitConverter.ToUInt16(data, offset)
                });
            }
            return result;
        }

        private byte[] ReadPolicyValue()
        {
            IntPtr hive = IntPtr.Zero;
            IntPtr key = IntPtr.Zero;
            try
            {
                int status = Registry.RegConnectRegistry(serverName, Microsoft.Win32.RegistryHive.LocalMachine, out hive);
                if (status != Win32Error.Success)
                    throw new Win32Exception(status);
                status = Registry.RegOpenKeyEx(hive, PolicyKeyPath, REG_OPTION_BACKUP_RESTORE, KEY_QUERY_VALUE, out key);
                if (status != Win32Error.Success)
                    throw new Win32Exception(status);
                int type;
                int size = 0;
                status = Registry.RegQueryValueEx(key, null, IntPtr.Zero, out type, null, ref size);
                if (status != Win32Error.Success)
                    throw new Win32Exception(status);
                byte[] data = new byte[size];
                status = Registry.RegQueryValueEx(key, null, IntPtr.Zero, out type, data, ref size);
                if (status != Win32Error.Success)
                    throw new Win32Exception(status);
                return data;
            }
            finally
            {
                if (key != IntPtr.Zero)
                    Registry.RegCloseKey(key);
                if (hive != IntPtr.Zero)
                    Registry.RegCloseKey(hive);
            }
        }
    }
}
