using System;
using System.Collections.Generic;
using System.Collections.Generic;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IConfRepSecurityEntry
    {
        bool Calculated { get; set; }
        IConfRepSecurityPrincipal SecurityPrincipal { get; set; }
        int PropertyFlagValue { get; set; }
        ConfRepSecurityEntryType Type { get; set; }
    }
}
