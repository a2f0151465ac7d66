using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IConfRepSession
    {
        long SessionId { get; set; }
        DateTime SessionDate { get; set; }
        bool ZeroSession { get; set; }
    }
}
