/*
 * Receives exceptions raised while reading from a server and writes them to the trace, together
 * with the server path and filer name given at construction; nothing is rethrown.
 */
using System;

using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;

namespace FSCRLib.NetAppFunctions.CMode
{
    class EvtxReadListener : IExceptionListener
    {
        private IErrorListener _errorListener;
        private string _filerName;
        private string _serverPath;

        public EvtxReadListener(string serverName, string serverPath, IErrorListener errorListener)
        {
            this._filerName = serverName; this._serverPath = serverPath; this._errorListener = errorListener;
        }

        public void OnError(Exception e)
        {
            Tracer.TraceFormatInfo(v.mv(912350293), this._serverPath, this._filerName, e);
        }
    }
}
