/*
 * Event arguments carrying one exception, which GetException returns unchanged, null included if
 * null was passed.
 */
using System;

namespace Ellavan.Spa.Common
{
    public class ErrorEventArgs : EventArgs
    {
        private readonly Exception exception;

        public ErrorEventArgs(Exception ex)
        {
            exception = ex;
        }

        public Exception GetException()
        {
            return exception;
        }
    }
}
