/*
 * Sends IACNode items over a named pipe to a remote server. The pipe is opened lazily on the first
 * Write or Flush through PipeHelper, and the pipe stream is wrapped in AcNodeStreamOutput, which
 * does the serialization. Dispose flushes first, then disposes the wrapper and the pipe stream.
 */
using System;
using FSCRLib.Streams.Util;
using Ellavan.AuditCore;

namespace FSCRLib.Impl.Interoperability
{
    class AcNodePipeStreamOutput : IOutputConveyer<IACNode>, IDisposable
    {
        /// <summary>
        /// Name of the Pipe (unique channel for consumer/producer communication)
        /// </summary>
        string pipeName;

        /// <summary>
        /// Unique for remote server, where the producer has been deployed
        /// </summary>
        string serverName;

        private void InitPipeIO()
        {
            // The flag makes the pipe open once; later calls reuse the same stream and wrapper.
            if (isPipeInitialized) return;
            pipeHelper = new PipeHelper();
            pipeStream = pipeHelper.OpenClientOutputStream(pipeName, serverName);
            pipeStreamOutput = new AcNodeStreamOutput(pipeStream);
            isPipeInitialized = true;
        }

        PipeHelper pipeHelper;
        System.IO.Stream pipeStream;
        
        AcNodeStreamOutput pipeStreamOutput;
        bool isPipeInitialized = false;

        public AcNodePipeStreamOutput(string pipeName, string serverName)
        {
            this.pipeName = pipeName;
            this.serverName = serverName;
        }

        #region IOutputConveyer<IACNode> Members

        public void Write(IACNode item)
        {
            InitPipeIO();
            pipeStreamOutput.Write(item);
        }

        public void Flush()
        {
            InitPipeIO();
            pipeStreamOutput.Flush();
        }

        #endregion

        #region The magic numbers of Dispose pattern

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Flush goes through InitPipeIO, so disposing an instance that never wrote still
                // opens the pipe before closing it.
                Flush();

                // The null checks cover the case where InitPipeIO threw before these fields were
                // assigned.
                if (pipeStreamOutput != null)
                    pipeStreamOutput.Dispose();

                // The pipe stream is disposed here because the wrapper's Dispose only flushes it.
                if (pipeStream != null)
                    pipeStream.Dispose();
            }
        }

        #endregion


    }
}
