using System;
using System.Collections.Generic;
using SCMLib.DatabaseManagement;

namespace SCMLib.StaticReports.DataBase.ConfRep.Converter
{
    public interface IScObjectToConfRepObjectValueConverter
    {
        IEnumerable<IConfRepObjectValue2> Convert(IEnumerable<ScObject> scObjectCollection, string itemName, string computerName);
    }
}
