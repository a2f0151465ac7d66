using System;
using System.Collections.Generic;

namespace SCMLib.Agent
{
    public interface ILongOperation
    {
    }
}
