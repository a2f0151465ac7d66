using System;
using System.Collections.Generic;

namespace SCMLib.StaticReports.DataBase.ConfRep.Inspector
{
    public interface IConfRepObjectValueInspector
    {
    }
}
