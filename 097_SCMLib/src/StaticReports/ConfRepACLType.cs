using System;
using System.Collections.Generic;

namespace SCMLib.StaticReports
{
    public enum ConfRepACLType
    {
    }
}
