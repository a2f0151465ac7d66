using SCMLib.RiskAssessment.Calculators;
using SCMLib.StateInTime.Library.EllavanLogging;
using SCMLib.StaticReports.DataBase;
using SCMLib.StaticReports.DataBase.ConfRep.Inspector;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SCMLib.RiskAssessment
{
    public interface IRiskCalculator
    {
        void Start();
        void StartSnapshot(string itemName, string sessionId);
        void Finish();
        IEnumerable<RiskCounter> GetResult();
        void FinishSnapshot(string itemName, string sessionId);
        bool Inspect(IConfRepObjectValue2 objectValue);
    }
}
