using System;
using System.Collections.Generic;

namespace SCMLib.ConfServer.DataCollection
{
    public enum DataCollectionStatus
    {
    }
}
