using System;
using System.Collections.Generic;
using SCMLib.StateInTime.StateInTimeUpload;

namespace SCMLib.StaticReports.DataBase
{
    public interface IConfRepObjectPropertyValue
    {
        IConfRepObjectProperty ObjectProperty { get; set; }
        string Value { get; set; }
    }
}
