using System;

namespace UAVR.Common.Errors
{
    /// <summary>
    /// One recorded error: its message and the exception behind it, if any.
    /// </summary>
    public class Error
    {
        public Error(string message, Exception exception)
        {
            Message = message;
            Exception = exception;
        }

        public string Message { get; private set; }

        public Exception Exception { get; private set; }
    }
}
