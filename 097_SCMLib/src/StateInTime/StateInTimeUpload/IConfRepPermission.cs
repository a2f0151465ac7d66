using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IConfRepPermission
    {
        int GrantedDenyMask { get; set; }
        int GrantedAccessMask { get; set; }
        Guid ObjectGuid { get; set; }
    }
}
