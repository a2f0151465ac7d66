/*
 * Error listener that writes each error's string form to the trace.
 */
namespace SCMLib.ServerSessions.Listeners
{
    class ErrorTracer: IErrorListener
    {
        #region IErrorListener Members

        public void Add(Error err)
        {
            Tracer.TraceInfo(err.ToString());
        }

        #endregion
    }
}
