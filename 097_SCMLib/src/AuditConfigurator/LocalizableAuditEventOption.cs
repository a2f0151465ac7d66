using System;
using System.ComponentModel;

namespace SCMLib.AuditConfigurator
{
    /// <summary>
    /// An audit policy state (the values of LocalPolicyEditor.AuditEventOption) as shown to the
    /// user; the text comes from the type converter.
    /// </summary>
    [Flags, TypeConverter(typeof(PolicyStateLocalizer))]
    public enum LocalizableAuditEventOption
    {
        NoAudit = 0,
        Success = 1,
        Failure = 2
    }
}
