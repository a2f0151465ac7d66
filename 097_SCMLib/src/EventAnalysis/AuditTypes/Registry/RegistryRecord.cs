using System;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.AuditTypes.Registry
{
    public class RegistryRecord
    {
    }
}
