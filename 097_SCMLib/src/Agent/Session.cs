/*
 * Base for agent sessions. Subclasses supply Open, Close, WriteMessage and ReadMessage. This class
 * adds a receive that polls with a timeout, one shared AgentMessage XmlSerializer, and a Dispose
 * that calls Close and swallows any exception it throws.
 */
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Serialization;

namespace SCMLib.Agent
{
    abstract class Session : IDisposable
    {
        protected static XmlSerializer xs;

        protected bool isOpened;
        protected bool isClosed;
        protected Guid sessionId;
        protected int messageCounter = -1;
        protected DateTime creationTime;

        static Session()
        {
            // Built once for the type and shared by every session instance.
            xs = new XmlSerializer(typeof(AgentMessage));
        }

        protected Session()
        { }

        public Guid SessionId => sessionId;
        
        public bool IsOpened => isOpened;

        public DateTime CreationTime => creationTime;

        /// <summary>
        /// Calls ReadMessage once per second until it returns a non-null message. If the timeout,
        /// in seconds, runs out first, it throws TimeoutException.
        /// </summary>
        public virtual AgentMessage ReceiveMessage(uint timeout)
        {
            AgentMessage msg = null;
            DateTime start = DateTime.UtcNow;

            while (true)
            {
                msg = ReadMessage();
                if (msg != null)
                {
                    return msg;
                }
                // With timeout 0 there is exactly one read, then the throw. With timeout 3 the
                // reads come at about 0, 1, 2 and 3 seconds; once the check after a read finds the
                // deadline passed, the loop stops.
                if (timeout == 0 || DateTime.UtcNow > start.AddSeconds(timeout))
                {
                    break;
                }

                Thread.Sleep(1000);
            };

            // Reached only through the break above, never when a message was returned.
            throw new TimeoutException();
        }

        public virtual void SendMessage(AgentMessage msg)
        {
            WriteMessage(msg);
        }

        public abstract void Close();

        public abstract Guid Open();

        protected void CheckActiveSession()
        {
            // Checks only isOpened; isClosed is not consulted here.
            if (!isOpened)
            {
                throw new AgentConnectionException(new InvalidOperationException("Session is not active"));
            }
        }

        protected abstract void WriteMessage(AgentMessage msg);

        protected abstract AgentMessage ReadMessage();

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Any exception from Close is caught and dropped, so disposing never throws because of
            // Close.
            try
            {
                Close();
            }
            catch
            { }
        }
    }
}
