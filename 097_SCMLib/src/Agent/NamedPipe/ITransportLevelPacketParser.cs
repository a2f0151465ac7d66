using System;
using System.Collections.Generic;

namespace SCMLib.Agent.NamedPipe
{
    public interface ITransportLevelPacketParser
    {
    }
}
