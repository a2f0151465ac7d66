using System;
using System.Collections.Generic;

namespace SCMLib.Agent.Operations
{
    public interface IOpManager<T>
    {
    }
}
