using System;
using System.Collections.Generic;

namespace SCMLib.StaticReports.DataBase.ConfRep.Provider
{
    public interface IConfRepObjectValueProvider
    {
    }
}
