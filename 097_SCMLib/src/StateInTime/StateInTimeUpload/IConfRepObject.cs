using System;
using System.Collections.Generic;
using SCMLib.StaticReports.DataBase;
using System.Collections.Generic;

namespace SCMLib.StateInTime.StateInTimeUpload
{
    public interface IConfRepObject
    {
        IConfRepItem Item { get; set; }
        string ObjectGUID { get; set; }
        IConfRepSession Session { get; set; }
        string ObjectSid { get; set; }
        IList<IConfRepPropertyValue> PropertyValues { get; }
        string ObjectPath { get; set; }
        string ObjectName { get; set; }
        string ObjectType { get; set; }
    }
}
