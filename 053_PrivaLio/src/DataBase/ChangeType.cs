namespace PrivaLio.DataBase
{
    /// <summary>
    /// Kind of a recorded change; the numbers are stored in the change tables.
    /// </summary>
    public enum ChangeType
    {
        ctNone = 0,
        ctAdd = 1,
        ctRemove = 2,
        ctModify = 3,
        ctReverted = 4,
        ctCollectedObject = 5,
        MOVED_OBJECT = 6,
        RENAMED_OBJECT = 7,
        LOGON = 8,
        LOGOFF = 9,
        FAILED_LOGON = 10,
        ChangeTypeRead = 11,
        ChangeTypeAttachHW = 12,
        ChangeTypeDetachHW = 13,
        GroupChanged = 14,
        GroupMembershipChanged = 15
    }

    /// <summary>
    /// Whether an audited access succeeded or failed.
    /// </summary>
    public enum EventType
    {
        etSuccess = 1,
        etFailure = 2
    }

    /// <summary>
    /// What a WMI audit string of a system-configuration change refers to.
    /// </summary>
    public enum WMIAuditType
    {
        None,
        Registry,
        LinkRegistry,
        LinkRegistryByChangesType,
        ServiceCM,
        ScheduledTasks,
        MSIInstaller,
        PlugPlay,
        LUG
    }

    /// <summary>
    /// Kind of value of a service-control-manager change.
    /// </summary>
    public enum WMISCMValueType
    {
        Managed,
        Virtual,
        NotManaged
    }
}
