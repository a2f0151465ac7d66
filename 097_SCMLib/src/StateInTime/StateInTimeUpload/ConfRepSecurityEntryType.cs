using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public enum ConfRepSecurityEntryType
    {
    }
}
