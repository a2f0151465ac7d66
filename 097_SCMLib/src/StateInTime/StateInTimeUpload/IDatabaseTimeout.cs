using System;
using System.Collections.Generic;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IDatabaseTimeout
    {
    }
}
