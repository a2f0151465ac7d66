using System;
using System.Collections.Generic;

namespace SCMLib.ConfServer.DataCollection
{
    public class MpState
    {
    }
}
