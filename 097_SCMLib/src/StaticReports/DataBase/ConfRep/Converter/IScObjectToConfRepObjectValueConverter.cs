using System;
using System.Collections.Generic;

namespace SCMLib.StaticReports.DataBase.ConfRep.Converter
{
    public interface IScObjectToConfRepObjectValueConverter
    {
    }
}
