using Ellavan.Common.Compression;
using Ellavan.WSA.Common;
using SCMLib.ConfigurationManagement;
using SCMLib.RiskAssessment;
using SCMLib.RiskAssessment.Calculators;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StaticReports.DataBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace SCMLib.StaticReports.DataBase.ConfRep.Inspector
{
    public interface IConfRepObjectValueInspector
    {
        void Start();
        void StartSnapshot(string itemName, string computerName);
        void Finish();
        void FinishSnapshot(string itemName, string computerName);
        bool Inspect(IConfRepObjectValue2 confRepObjectValue);
    }
}
