using System;
using System.Collections.Generic;
using SCMLib.StateInTime.StateInTimeUpload;

namespace SCMLib.StaticReports.DataBase
{
    public interface IConfRepComputerObject : IConfRepObject2
    {
        string ComputerName { get; set; }
        int Size { get; }
    }
}
