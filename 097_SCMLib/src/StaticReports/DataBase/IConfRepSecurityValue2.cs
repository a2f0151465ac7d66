using System;
using System.Collections.Generic;

namespace SCMLib.StaticReports.DataBase
{
    public interface IConfRepSecurityValue2
    {
    }
}
