using System;
using System.Collections.Generic;

namespace SCMLib.Omits
{
    public interface IGlobalOmitListProvider
    {
    }
}
