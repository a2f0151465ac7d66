/*
 * Server side of one pipe connection, wrapping a NamedPipeServerStream created by the message
 * handler. It tracks lastMessageTime so Overrunning turns positive after 60 seconds without a
 * received message. IsMessageAvailable polls for incoming data with a one-byte pending read that
 * never blocks. Receiving and writing use the same packet framing as the client. The copy
 * constructor reuses the pipe for a fresh session: it disconnects the current client and marks the
 * old session so disposing it leaves the pipe open. A session opens only once, and only while its
 * pipe is connected.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace SCMLib.Agent.NamedPipe
{
    internal class HostSession : SCMLib.Agent.Session
    {
        #region Fields
        protected DateTime lastMessageTime;
        protected TimeSpan maxInactivityTime = TimeSpan.FromSeconds(60);

        private readonly ITransportLevelPacketParser _parser;
        private readonly NamedPipeServerStream _pipe;
        /// <summary>
        /// Collects the probe byte taken by IsMessageAvailable together with the rest of that
        /// message read by BeginRead, and is emptied after each BeginRead.
        /// </summary>
        private readonly MemoryStream _stream = new MemoryStream();
        private IAsyncResult _connection;
        /// <summary>
        /// Outstanding one-byte probe read carried between polls; null when no probe is pending.
        /// </summary>
        private IAsyncResult _pendingReadOperationHandle;
        /// <summary>
        /// Set to false on a session whose pipe has been handed to a successor, so its Close and
        /// Dispose leave the shared pipe untouched.
        /// </summary>
        private bool _disposePipeOnDispose = true;

        private TimeSpan _writeTimeout = TimeSpan.FromSeconds(30);
        #endregion

        #region Properties

        public string ClientComputerName
        {
            get
            {
                try
                {
                    // Any failure, such as no client being connected, is turned into a null name
                    // rather than an exception.
                    return GetNamedPipeClientComputerName(_pipe.SafePipeHandle);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Positive once the inactivity limit is exceeded: a last message 75 seconds ago gives 75 -
        /// 60 = 15 seconds, while 40 seconds ago gives -20 seconds.
        /// </summary>
        public TimeSpan Overrunning => (DateTime.UtcNow - lastMessageTime) - maxInactivityTime;

        public bool IsMessageAvailable
        {
            get
            {
                if (!_pipe.IsConnected)
                    return false;

                // A probe is only started when none is pending, so repeated polls never issue
                // overlapping reads on the pipe.
                if (_pendingReadOperationHandle == null)
                {
                    _pipe.ReadMode = PipeTransmissionMode.Message;
                    // Reading a single byte in message mode takes only the first byte of the next
                    // message; the remainder stays in the pipe for BeginRead.
                    const int howMuch = 1;
                    var data = new byte[howMuch];
                    // The buffer is passed as the async state so the probed byte can be recovered
                    // here once the read completes.
                    _pendingReadOperationHandle = _pipe.BeginRead(data, 0, howMuch,
                                                                  null, data);
                }
                if (_pendingReadOperationHandle.IsCompleted)
                {
                    try
                    {
                        var gotBytes = _pipe.EndRead(_pendingReadOperationHandle);
                        // The probe byte is kept in _stream so that BeginRead returns it joined
                        // with the rest of the message.
                        _stream.Write((byte[])_pendingReadOperationHandle.AsyncState, 0, gotBytes);
                        // Zero bytes means the read ended without data, which is reported as no
                        // message available.
                        return gotBytes > 0;
                    }
                    finally
                    {
                        // Cleared whether EndRead succeeds or throws, so the next poll starts a
                        // new probe.
                        _pendingReadOperationHandle = null;
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        public bool IsConnected => _pipe.IsConnected;

        #region Constructor

        public HostSession(NamedPipeServerStream pipe, ITransportLevelPacketParser parser = null)
        {
            _pipe = pipe;
            // When no parser is supplied, the default TransportLevelPacketParser is used.
            _parser = parser ?? new TransportLevelPacketParser();
        }

        public HostSession(HostSession oldSession)
            : this(oldSession._pipe, oldSession._parser)
        {
            // The old session is told not to close the pipe, so disposing it after this
            // constructor runs keeps the pipe usable by this new session.
            oldSession._disposePipeOnDispose = false;
            // Disconnects the client from the shared pipe, so the new session starts unconnected.
            Disconnect();
        }

        #endregion

        #region SCMLib.Agent.NamedPipe.Session Members

        public override Guid Open()
        {
            // A session can only open on a pipe that already has a client connected.
            if (!_pipe.IsConnected) throw new InvalidOperationException();

            // isClosed is never reset, so a closed session cannot be reopened; the pipe is reused
            // through a new HostSession instead.
            if (isClosed) throw new InvalidOperationException("Trying to open a session that has been closed");
            if (isOpened) throw new InvalidOperationException("Trying to open a session that has been opened");

            isOpened = true;
            sessionId = Guid.NewGuid();
            creationTime = DateTime.UtcNow;
            lastMessageTime = creationTime;
            // Discards any bytes left over from an earlier use of this buffer.
            _stream.SetLength(0);
            return sessionId;
        }

        public override AgentMessage ReceiveMessage(uint timeout)
        {
            if (!isOpened)
                throw new InvalidOperationException("This operation is only available when a session is opened");

            byte[] receivedBytes;

            using (var bufferStream = new MemoryStream())
            {
                TransportLevelPacket parsedPacket;
                do
                {
                    receivedBytes = BeginRead(timeout);
                    // Unlike the client, an empty read here is treated as malformed input and
                    // throws rather than returning null.
                    if (receivedBytes.Length == 0)
                        throw new InvalidDataException();

                    parsedPacket = _parser.ParsePacket(receivedBytes);

                    bufferStream.Write(parsedPacket.Payload, 0, parsedPacket.Payload.Length);
                }
                while (!parsedPacket.IsEndOfMessage);

                var xmlString = Encoding.UTF8.GetString(bufferStream.ToArray());
                AgentMessage agentMessage = XmlHelper.XmlDeserialize<AgentMessage>(xmlString, xs);

                if (agentMessage == null)
                    Tracer.TraceFormatInfo(
                        $"Session[{sessionId}] receive invalid message: \r\n{xmlString}");

                // Refreshed after every complete read, including one that deserialized to null,
                // which keeps Overrunning from timing the session out.
                lastMessageTime = DateTime.UtcNow;
                return agentMessage;
            }
        }

        public override void Close()
        {
            // Returns early on a session that is not open or was already closed, so repeated calls
            // do nothing.
            if (!IsOpened || isClosed)
                return;

            isOpened = false;
            isClosed = true;

            // A pipe handed to a successor session stays open, while this session's own byte
            // buffer is always closed.
            if (_disposePipeOnDispose)
            {
                _pipe.Close();
            }
            _stream.Close();
        }

        public void Disconnect()
        {
            try
            {
                // The session is marked not opened before disconnecting, and any exception from
                // Disconnect is swallowed so it can be called whatever the pipe state is.
                isOpened = false;
                _pipe.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        protected override void WriteMessage(AgentMessage message)
        {
            if (!isOpened)
                throw new InvalidOperationException("This operation is only available when a session is opened");

            // Framing matches the client: UTF-8 XML split into packets that each fit 65536 bytes
            // after parser overhead.
            var messageBytes = new byte[0];
            if (message != null)
                messageBytes = Encoding.UTF8.GetBytes(XmlHelper.XmlSerialize(message, xs));

            int maxPayloadSize = 65536 - _parser.PacketOverhead;
            var packets = TransportHelper.PreparePackets(messageBytes, maxPayloadSize);

            foreach (var packet in packets)
                BeginWrite(_parser.PrepareBytes(packet));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
                // Only a session that still owns its pipe disposes it.
                if (_disposePipeOnDispose)
                {
                    _pipe.Dispose();
                }
                _stream.Dispose();
            }
        }

        protected override AgentMessage ReadMessage()
        {
            throw new NotSupportedException();
        }

        #endregion


        #region Private Methods

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool GetNamedPipeClientComputerName(SafePipeHandle pipe, IntPtr nameBuffer, int bufferLength);

        private string GetNamedPipeClientComputerName(SafePipeHandle pipe)
        {
            // The native call writes an ANSI name into this buffer, so it is pinned for the
            // duration of the call and freed in finally.
            var nameBuffer = new byte[128];
            var nameBufferHandle = new GCHandle();

            try
            {
                nameBufferHandle = GCHandle.Alloc(nameBuffer, GCHandleType.Pinned);
                // A false return is turned into a Win32Exception carrying the native last error,
                // which ClientComputerName turns into null.
                if (!GetNamedPipeClientComputerName((SafePipeHandle)pipe, nameBufferHandle.AddrOfPinnedObject(), nameBuffer.Length))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                var name = Marshal.PtrToStringAnsi(nameBufferHandle.AddrOfPinnedObject());
                return name;
            }
            finally
            {
                if (nameBufferHandle.IsAllocated)
                    nameBufferHandle.Free();
            }
        }

        private void BeginWrite(byte[] bytes)
        {
            var opResult = _pipe.BeginWrite(bytes, 0, bytes.Length, null, null);

            var timeoutHappened = !opResult.AsyncWaitHandle.WaitOne(_writeTimeout);
            if (timeoutHappened)
            {
                // A write timeout disconnects the client but leaves the pipe instance itself open.
                Disconnect();
                throw new TimeoutException();
            }

            _pipe.EndWrite(opResult);
            _pipe.Flush();
        }

        private byte[] BeginRead(uint timeout)
        {
            byte[] data;
            IAsyncResult ar;
            int bytesRead;
            try
            {
                _pipe.ReadMode = PipeTransmissionMode.Message;
                do
                {
                    data = new byte[1024];
                    ar = _pipe.BeginRead(data, 0, data.Length, null, null);

                    // The timeout is in seconds and applies to each 1024-byte read separately.
                    var timeoutHappened = !ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(timeout));
                    if (timeoutHappened)
                        throw new TimeoutException();

                    bytesRead = _pipe.EndRead(ar);
                    // Appends after any byte already placed in _stream by the IsMessageAvailable
                    // probe.
                    _stream.Write(data, 0, bytesRead);
                }
                while (!_pipe.IsMessageComplete);

                // Returns the probe byte, if any, followed by the rest of the pipe message as one
                // packet.
                return _stream.ToArray();
            }
            finally
            {
                // The buffer is emptied even when a read times out or throws.
                _stream.SetLength(0);
            }


        }

        #endregion
    }
}
