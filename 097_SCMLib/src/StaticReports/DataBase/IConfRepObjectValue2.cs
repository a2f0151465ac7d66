using System;
using System.Collections.Generic;
using System.Collections.Generic;

namespace SCMLib.StaticReports.DataBase
{
    public interface IConfRepObjectValue2
    {
        IConfRepSecurityValue2 DaclWithShareLevelValue { get; set; }
        int Size { get; }
        ICollection<IConfRepObjectPropertyValue> PropertyValues { get; set; }
        IConfRepComputerObject ConfRepObject { get; set; }
        IConfRepSecurityValue2 DACLValue { get; set; }
        IConfRepSecurityValue2 SACLValue { get; set; }
    }
}
