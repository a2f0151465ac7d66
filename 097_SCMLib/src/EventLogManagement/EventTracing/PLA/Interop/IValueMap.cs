using System;
using System.Collections.Generic;

namespace SCMLib.EventLogManagement.EventTracing.PLA.Interop
{
    public interface IValueMap
    {
    }
}
