using System;
using System.Collections.Generic;

namespace SCMLib.AuditConfigurator
{
    public interface IAuditPolicyProcessor
    {
    }
}
