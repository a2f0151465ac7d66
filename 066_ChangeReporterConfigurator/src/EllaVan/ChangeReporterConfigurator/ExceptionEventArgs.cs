/*
 * Event data that exposes the carried exception through the public exception field, which callers
 * can reassign.
 */
using System;

namespace EllaVan.ChangeReporterConfigurator
{
    public class ExceptionEventArgs : EventArgs
    {
        public Exception exception;

        public ExceptionEventArgs(Exception exception)
        {
            this.exception = exception;
        }
    }
}
