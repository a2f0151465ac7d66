using System;
using System.Collections.Generic;
using SCMLib.StateInTime.StateInTimeUpload;
using System.Collections.Generic;

namespace SCMLib.StaticReports.DataBase
{
    public interface IConfRepObject2
    {
        IConfRepItem Item { get; set; }
        IConfRepSession Session { get; set; }
        string ObjectGUID { get; set; }
        bool Hidden { get; set; }
        string ObjectType { get; set; }
        string ObjectSid { get; set; }
        string ObjectName { get; set; }
        string ObjectPath { get; set; }
    }
}
