using System;
using System.Collections.Generic;
using SCMLib.StateInTime.StateInTimeUpload;

namespace SCMLib.StaticReports.DataBase
{
    public interface IConfRepSecurityValue2
    {
        IBaseAclInfo BaseACL { get; }
        bool Inherited { get; }
        IEnumerable<IConfRepSecurityEntry> SecurityEntries { get; }
        int Size { get; }
    }
}
