namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// What a configuration change rule audits: any object, a device, or one of the registry kinds
    /// whose changes are merged with the registry events.
    /// </summary>
    public enum WMIAuditType
    {
        Generic,
        Device,
        RegistryKey,
        RegistryValue,
        RegistryLink
    }
}
