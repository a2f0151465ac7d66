using System;

using SCMLib.Properties;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Listeners;

namespace SCMLib.Omits
{
    /// <summary>
    /// Triggers error event on Exception
    /// </summary>
    class ParseExceptionListener : IExceptionListener
    {
        IErrorListener _eListener;
        string _omitFileName;
        public ParseExceptionListener(string omitName, IErrorListener eListener)
        {
            _omitFileName = omitName;
            _eListener = eListener;
        }
        /// <summary>
        /// Add error to error list
        /// </summary>
        /// <param name="Ex">current Exception</param>
        public void OnError(Exception Ex)
        {
            // The format string takes the file name as argument 0 and the exception message as
            // argument 1.
            string format = Resources.OmitFileReadError;
            _eListener.Add(new Error(SeverityLevel.Warning, SCMLib.ServerAnalysis.ServerHelper.MachineName,
                string.Format(format, _omitFileName, Ex.Message)));
            Tracer.TraceFormatInfo(format, _omitFileName, Ex);
        }
    }
}
