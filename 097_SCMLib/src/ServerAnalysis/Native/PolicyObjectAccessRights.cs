using System;
using System.Collections.Generic;

namespace SCMLib.ServerAnalysis.Native
{
    public enum PolicyObjectAccessRights
    {
    }
}
