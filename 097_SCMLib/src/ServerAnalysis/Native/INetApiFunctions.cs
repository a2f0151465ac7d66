using System;
using System.Collections.Generic;

namespace SCMLib.ServerAnalysis.Native
{
    public interface INetApiFunctions
    {
    }
}
