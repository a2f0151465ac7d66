/*
 * Implements the client end of the agent pipe. Open connects a NamedPipeClientStream to the given
 * server and pipe name within 15 seconds and assigns a fresh session id. WriteMessage serializes
 * an AgentMessage to UTF-8 XML, splits it into transport packets sized to fit 65536 bytes after
 * parser overhead, and writes each packet with a 30-second limit. ReceiveMessage reads whole pipe
 * messages, parses each into a packet and gathers payloads in _buffer until the end-of-message
 * packet, then deserializes the result. Sending and receiving require Open first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Text;

namespace SCMLib.Agent.NamedPipe
{
    internal class ClientSession : SCMLib.Agent.Session
    {
        #region Fields
        private readonly ITransportLevelPacketParser _parser;
        /// <summary>
        /// Reassembly buffer shared across ReceiveMessage calls; it is emptied in that method's
        /// finally block after each complete message.
        /// </summary>
        private readonly MemoryStream _buffer = new MemoryStream();
        protected string serverName;
        protected string pipeName;
        private NamedPipeClientStream _pipe;

        /// <summary>
        /// Applied to each packet write separately, not to the whole message; on expiry the pipe is
        /// closed.
        /// </summary>
        TimeSpan writeTimeout = TimeSpan.FromSeconds(30);
        /// <summary>
        /// Converted to 15000 milliseconds for NamedPipeClientStream.Connect.
        /// </summary>
        TimeSpan connectTimeout = TimeSpan.FromSeconds(15);
        #endregion

        #region Properties
        public string ServerName => serverName;
        #endregion

        #region Cosntructor
        public ClientSession(string serverName, string pipeName)
            : this(serverName, pipeName, new TransportLevelPacketParser())
        {
        }

        public ClientSession(string serverName, string pipeName, ITransportLevelPacketParser parser)
        {
            this.serverName = serverName;
            this.pipeName = pipeName;
            _parser = parser;
        }
        #endregion

        #region SCMLib.Agent.NamedPipe.Session Members

        public override Guid Open()
        {
            // A second Open on a live session throws; after Close, isOpened is false, so Open
            // builds a new pipe and a new session id.
            if (isOpened)
                throw new Exception("Session is opened");

            // The id is assigned before connecting, so a failed Connect leaves a new id while
            // isOpened stays false.
            sessionId = Guid.NewGuid();

            _pipe = new NamedPipeClientStream(this.serverName, this.pipeName, PipeDirection.InOut,
                                              PipeOptions.Asynchronous);
            // PipeOptions.Asynchronous matches the BeginRead/BeginWrite calls used below with
            // wait-handle timeouts.
            _pipe.Connect((int)connectTimeout.TotalMilliseconds);

            isOpened = true;
            return sessionId;
        }

        public override AgentMessage ReceiveMessage(uint timeout)
        {
            if (!isOpened)
                throw new InvalidOperationException("This operation is only available when a session is opened");

            TransportLevelPacket tlPacket;
            // Each pipe message carries one transport packet, and a logical message may span
            // several packets.
            do
            {
                byte[] bytes = BeginRead(timeout);
                // A zero-length read ends the call with null instead of a message.
                if (bytes.Length == 0)
                    return null;

                tlPacket = _parser.ParsePacket(bytes);
                _buffer.Write(tlPacket.Payload, 0, tlPacket.Payload.Length);
            }
            while (!tlPacket.IsEndOfMessage);

            try
            {
                // Decoding waits until all payloads are joined, so a multi-byte UTF-8 character
                // split across two packets still decodes correctly.
                var message = Encoding.UTF8.GetString(_buffer.ToArray());
                var msg = XmlHelper.XmlDeserialize<AgentMessage>(message, xs);
                // Deserialization can yield null; the raw text is traced and null is returned to
                // the caller.
                if (msg == null)
                {
                    Tracer.TraceFormatInfo($"Session[{sessionId}] receive invalid message: \r\n{message}");
                }
                return msg;
            }
            finally
            {
                // Runs even when deserialization throws, so the next message starts from an empty
                // buffer.
                _buffer.SetLength(0);
            }
        }

        protected override void WriteMessage(AgentMessage message)
        {
            if (!isOpened)
                throw new InvalidOperationException("This operation is only available when a session is opened");

            var messageBytes = new byte[0];
            if (message != null)
                messageBytes = Encoding.UTF8.GetBytes(XmlHelper.XmlSerialize(message, xs));

            // Each packet plus its parser overhead must fit in 65536 bytes; if the overhead were 8
            // bytes, a 100000-byte message would go out as 65528 and 34472 byte payloads.
            int maxPayloadSize = 65536 - _parser.PacketOverhead;
            var packets = TransportHelper.PreparePackets(messageBytes, maxPayloadSize);

            // Packets are written strictly in order, each waiting for completion, and a timeout
            // throws partway through the message.
            foreach (TransportLevelPacket packet in packets)
                BeginWrite(_parser.PrepareBytes(packet));
        }

        /// <summary>
        /// Closes the pipe; a session not opened, or already closed, is left as it is.
        /// </summary>
        public override void Close()
        {
            if (!isOpened)
                return;

            isOpened = false;
            _pipe.Close();
        }

        protected override AgentMessage ReadMessage()
        {
            // The base class read path is not used here; callers read through ReceiveMessage with
            // a timeout instead.
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // Close runs first so the session is marked closed whether or not managed resources
            // are released.
            Close();

            if (disposing)
            {
                if (_pipe != null)
                    _pipe.Dispose();

                if (_buffer != null)
                    _buffer.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Private Methods

        private void BeginWrite(byte[] bytes)
        {
            var opResult = _pipe.BeginWrite(bytes, 0, bytes.Length, null, null);

            // The async begin call plus a bounded wait is how a timeout is put on a pipe write.
            var timeoutHappened = !opResult.AsyncWaitHandle.WaitOne(writeTimeout);
            if (timeoutHappened)
            {
                // Closing the pipe abandons the pending write before the TimeoutException is
                // thrown.
                _pipe.Close();
                throw new TimeoutException();
            }

            _pipe.EndWrite(opResult);

            _pipe.Flush();
        }

        private byte[] BeginRead(uint timeout)
        {
            var data = new List<byte>();

            // Message mode lets IsMessageComplete report when one pipe message has been fully
            // read. A 2500-byte message, for example, arrives as reads of 1024, 1024 and 452
            // bytes.
            _pipe.ReadMode = PipeTransmissionMode.Message;
            const int bufSize = 1024;

            do
            {
                var message = new byte[bufSize];
                var ar = _pipe.BeginRead(message, 0, bufSize, null, null);

                // The timeout is in seconds and applies to each 1024-byte read, not to the whole
                // message.
                var timeoutHappened = !ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(timeout));
                if (timeoutHappened)
                    throw new TimeoutException();

                var readSize = _pipe.EndRead(ar);
                // Only the bytes actually read are kept, dropping the unused tail of the 1024-byte
                // buffer.
                data.AddRange(message.Take(readSize));

            }
            while (!_pipe.IsMessageComplete);

            return data.ToArray();
        }

        #endregion

    }
}
