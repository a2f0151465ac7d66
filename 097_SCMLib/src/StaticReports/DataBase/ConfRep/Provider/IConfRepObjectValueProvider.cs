using System;
using System.Collections.Generic;
using System.Linq;

namespace SCMLib.StaticReports.DataBase.ConfRep.Provider
{
    public interface IConfRepObjectValueProvider
    {
        IEnumerable<IConfRepObjectValue2> GetConfRepObjectValueCollection();
    }
}
