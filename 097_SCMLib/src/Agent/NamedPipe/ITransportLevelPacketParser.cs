using System;
using System.Collections.Generic;

namespace SCMLib.Agent.NamedPipe
{
    /// <summary>
    /// Turns transport packets into pipe messages and back.
    /// </summary>
    public interface ITransportLevelPacketParser
    {
        /// <summary>Bytes a packet adds to its payload.</summary>
        int PacketOverhead { get; }

        TransportLevelPacket ParsePacket(byte[] bytes);

        byte[] PrepareBytes(TransportLevelPacket packet);
    }
}
