using System;
using System.Collections.Generic;

namespace SCMLib.RiskAssessment
{
    public interface IRiskCalculator
    {
    }
}
