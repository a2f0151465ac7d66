using System;
using System.Collections.Generic;
using System.IO;

namespace SCMLib.Agent.NamedPipe
{
    /// <summary>
    /// One pipe message's share of an agent message; the last share is marked.
    /// </summary>
    public class TransportLevelPacket
    {
        public TransportLevelPacket(byte[] payload, bool isEndOfMessage)
        {
            Payload = payload;
            IsEndOfMessage = isEndOfMessage;
        }

        public byte[] Payload { get; }

        public bool IsEndOfMessage { get; }
    }

    /// <summary>
    /// A packet is one flag byte (1 on the message's last packet) followed by its payload.
    /// </summary>
    public class TransportLevelPacketParser : ITransportLevelPacketParser
    {
        public int PacketOverhead => 1;

        public TransportLevelPacket ParsePacket(byte[] bytes)
        {
            if (bytes == null || bytes.Length < PacketOverhead)
                throw new InvalidDataException("Transport packet has no header");
            var payload = new byte[bytes.Length - PacketOverhead];
            Array.Copy(bytes, PacketOverhead, payload, 0, payload.Length);
            return new TransportLevelPacket(payload, bytes[0] == 1);
        }

        public byte[] PrepareBytes(TransportLevelPacket packet)
        {
            var bytes = new byte[packet.Payload.Length + PacketOverhead];
            bytes[0] = packet.IsEndOfMessage ? (byte)1 : (byte)0;
            Array.Copy(packet.Payload, 0, bytes, PacketOverhead, packet.Payload.Length);
            return bytes;
        }
    }

    internal static class TransportHelper
    {
        /// <summary>
        /// Splits a message into packets of at most maxPayloadSize bytes; an empty message is one
        /// empty last packet.
        /// </summary>
        public static IEnumerable<TransportLevelPacket> PreparePackets(byte[] message, int maxPayloadSize)
        {
            int offset = 0;
            do
            {
                int size = Math.Min(maxPayloadSize, message.Length - offset);
                var payload = new byte[size];
                Array.Copy(message, offset, payload, 0, size);
                offset += size;
                yield return new TransportLevelPacket(payload, offset >= message.Length);
            }
            while (offset < message.Length);
        }
    }
}
