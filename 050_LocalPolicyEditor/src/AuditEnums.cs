namespace LocalPolicyEditor
{
    using System;

    /// <summary>
    /// Legacy audit categories, in the order of the native POLICY_AUDIT_EVENT_TYPE enumeration.
    /// </summary>
    public enum AuditEventType
    {
        System,
        Logon,
        ObjectAccess,
        PrivilegeUse,
        DetailedTracking,
        PolicyChange,
        AccountManagement,
        DirectoryServiceAccess,
        AccountLogon
    }

    /// <summary>
    /// Audit setting of a category or subcategory (POLICY_AUDIT_EVENT_* values).
    /// </summary>
    [Flags]
    public enum AuditEventOption
    {
        Unchanged = 0,
        NoAudit = 0,
        Success = 1,
        AuditSuccess = 1,
        Failure = 2,
        AuditFailure = 2,
        None = 4,
        ChangeOverwrites = 8
    }

    /// <summary>
    /// The subcategory set of an OS version.
    /// </summary>
    public enum AuditPolVersion
    {
        Undefined,
        Legacy,
        Vista,
        NT60,
        NT61,
        NT62,
        NT63,
        NT10,
        NT10_1
    }

    /// <summary>
    /// Setting value column of audit.csv; NotConfigured rows are not written.
    /// </summary>
    [Flags]
    public enum CsvAuditOption
    {
        NotConfigured = -1,
        NoAudit = 0,
        Success = 1,
        Failure = 2
    }

    /// <summary>
    /// Options value of gpt.ini: the halves of the policy that are disabled.
    /// </summary>
    [Flags]
    public enum GpDisabledOptions
    {
        None = 0,
        UserConfiguration = 1,
        ComputerConfiguration = 2
    }
}
