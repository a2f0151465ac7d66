using SCMLib.ConfigurationManagement;
using SCMLib.RiskAssessment.Calculators;
using SCMLib.StateInTime.Library;
using SCMLib.StateInTime.Library.EllavanLogging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SCMLib.RiskAssessment
{
    public interface IRiskSettings
    {
        string[] GetRiskCounterParameters(string riskName, string parameterName);
    }
}
