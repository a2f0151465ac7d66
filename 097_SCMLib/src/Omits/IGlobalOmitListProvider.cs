using PrivaLio.AgentsUpgrade;
using System;
using System.Collections.Generic;

namespace SCMLib.Omits
{
    public interface IGlobalOmitListProvider
    {
        SupportedAgentVersions GetSupportedAgentVersions();
    }
}
