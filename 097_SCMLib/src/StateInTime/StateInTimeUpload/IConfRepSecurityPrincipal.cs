using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IConfRepSecurityPrincipal
    {
        System.Security.Principal.SecurityIdentifier SID { get; set; }
    }
}
