namespace LocalPolicyEditor
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Native AUDIT_POLICY_INFORMATION record of the advanced audit API.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class AUDIT_POLICY_INFORMATION
    {
        public Guid AuditSubCategoryGuid;
        public AuditEventOption AuditingInformation;
        public Guid AuditCategoryGuid;
    }
}
