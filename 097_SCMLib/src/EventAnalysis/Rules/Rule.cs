using System;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Rules
{
    public class Rule
    {
    }
}
