/*
 * Implements the exception listener by only tracing each reported exception as an info message
 * about the event collector server.
 */
using FSCRLib.ServerAnalysis;
using System;

namespace FSCRLib.Impl
{
    public class ExceptionTracer : IExceptionListener
    {
        string message = "Event collector server encountered exception {0}";

        public ExceptionTracer()
        {

        }

        public void OnError(Exception ex)
        {
            Tracer.TraceFormatInfo(message, ex);
        }
    }
}
