using System;
using System.Collections.Generic;

namespace SCMLib.RiskAssessment
{
    public class RiskResultsKeeper
    {
    }
}
