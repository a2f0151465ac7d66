using System;
using System.Collections.Generic;

namespace SCMLib
{
    public interface IBulkStateManagerProvider
    {
    }
}
